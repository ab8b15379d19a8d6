/*
 * Template, mapping and simulation choices. The first member of each enum, such as
 * KeepCurrentDesign or ShowMe, is its default value.
 */
namespace NortaRo.Core.Templates;

public enum InsertDesignMode { KeepCurrentDesign, KeepSourceDesign }

public enum MapMethod { TypeKey, Name, RoleFit, RoleDefault, Manual, Unmapped }

public enum MouseCursorStyle { Arrow, Hand }

public enum PhotoAlbumLayout { FitToSlide, OnePicture, TwoPictures, FourPictures }

public enum SimulationMode { ShowMe, TryMe, TestMe }

public enum TemplateDecoration { None, Hairline, Band, Bar }
