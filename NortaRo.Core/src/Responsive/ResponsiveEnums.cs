/*
 * Responsive settings enums. Desktop is another name for Laptop, so both parse to the same device
 * class.
 */
namespace NortaRo.Core.Responsive;

public enum DeviceClass { Phone, Tablet, Laptop, Desktop = Laptop }

public enum PropertyGroup { Geometry, Visual, Layout, Container }

public enum StackMode { Mobile, TabletAndMobile, TabletTwoUp, Never }

public enum ValueLevel { Slide, Layout, Master, Style, Theme, Default }
