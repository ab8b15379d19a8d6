/*
 * Draws authoring overlays on the slide canvas for a single selected quiz question and keeps a
 * floating edit button and freeform point-editing state for the selected object. Hotspot questions
 * get green or red region outlines. Drag/drop questions get coloured target frames, dashed links
 * from items to targets, shaded landing previews, role badges and Drag Over labels. Colours are
 * keyed by a target's index in DropTargets through DragDropVisual.PairColor, so related parts
 * match. Object positions come from ObjectScreenRect and the scene node map _nodeMap, which also
 * feeds the FreeformParts helpers through ObjectBox.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using NortaRo.Core.Interactions;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    private void DrawObjectDragDropOverlay(DrawingContext dc)
	{
		QuizQuestionObject qo;
		QuestionSpec spec;
		// The assignments inside the condition bind qo and spec only when every earlier test
		// passed; any failed test means nothing is drawn.
		if (Selection == null || Selection.Count != 1 || (qo = (Selection.Primary as QuizQuestionObject)) == null || (spec = qo.Spec) == null)
		{
			return;
		}
		if (FreeformQuestion.IsObjectHotspot(qo))
		{
			foreach (HotspotRegion region in spec.Regions)
			{
				Rect? rect2 = ObjectScreenRect(region.ObjectId);
				if (rect2.HasValue)
				{
					Rect value2 = rect2.GetValueOrDefault();
					// Correct regions get a solid green 2-px outline and wrong ones a dashed red
					// one, so the two differ in line style as well as colour; regions whose object
					// has no screen rect are skipped.
					dc.DrawRectangle(null, new Pen(new SolidColorBrush(region.IsCorrect ? Color.FromRgb(22, 163, 74) : Color.FromRgb(220, 38, 38)), 2.0)
					{
						DashStyle = (region.IsCorrect ? DashStyles.Solid : DashStyles.Dash)
					}, value2);
				}
			}
			return;
		}
		if (!FreeformQuestion.IsObjectDragDrop(qo))
		{
			return;
		}
		// Each drop target is framed in the colour of its index in DropTargets; the links, landing
		// fills, badges and hover labels below use the same index, so parts that belong together
		// share a colour.
		for (int i = 0; i < spec.DropTargets.Count; i++)
		{
			Rect? rect3 = ObjectScreenRect(spec.DropTargets[i].ObjectId);
			if (!rect3.HasValue)
			{
				continue;
			}
			Rect r2 = rect3.GetValueOrDefault();
			dc.DrawRectangle(null, new Pen(new SolidColorBrush(DragDropVisual.PairColor(i)), 2.0)
			{
				DashStyle = DashStyles.Solid
			}, r2);
		}
		foreach (DragItem item in spec.DragItems)
		{
			Rect? rect4 = ObjectScreenRect(item.ObjectId);
			if (!rect4.HasValue)
			{
				continue;
			}
			Rect r = rect4.GetValueOrDefault();
			// The item's dashed frame is drawn once, in the colour of the first target that
			// resolves and has a screen rect; later targets only add links and dots.
			bool first = true;
			foreach (string tid in item.TargetIds)
			{
				// A target id that matches no drop target gives -1 here and is skipped.
				int num = spec.DropTargets.IndexOf(spec.DropTargets.FirstOrDefault((NortaRo.Core.Model.DropTarget x) => x.Id == tid));
				if (num < 0)
				{
					continue;
				}
				Rect? rect3 = ObjectScreenRect(spec.DropTargets[num].ObjectId);
				if (rect3.HasValue)
				{
					Rect t = rect3.GetValueOrDefault();
					Pen pen = new Pen(new SolidColorBrush(DragDropVisual.PairColor(num)), 1.5)
					{
						DashStyle = DashStyles.Dash
					};
					if (first)
					{
						dc.DrawRectangle(null, pen, r);
					}
					first = false;
					// Links join centre to centre; when the target's centre lies inside the item's
					// rect, no line is drawn and only the 3-px dot marks it. EdgeToward starts the
					// line at the item's border: item (0,0,100,50) has centre (50,25), and a
					// target centre at (250,25) gives a line from (100,25) to (250,25).
					Point point = new Point(r.X + r.Width / 2.0, r.Y + r.Height / 2.0);
					Point point2 = new Point(t.X + t.Width / 2.0, t.Y + t.Height / 2.0);
					if (!r.Contains(point2))
					{
						dc.DrawLine(pen, EdgeToward(r, point, point2), point2);
					}
					dc.DrawEllipse(pen.Brush, null, point2, 3.0, 3.0);
				}
			}
		}
		// Landing rects are passed through ToSurface before drawing, unlike the ObjectScreenRect
		// results above; each gets a dotted 1-px border and a fill of the target colour at alpha
		// 40 of 255.
		foreach (var (movedId, target, screen2) in ObjectDropLandings(qo))
		{
			Color color = DragDropVisual.PairColor(target);
			Pen pen2 = new Pen(new SolidColorBrush(color), 1.0)
			{
				DashStyle = DashStyles.Dot
			};
			dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, color.R, color.G, color.B)), pen2, ToSurface(screen2));
		}
		foreach (var (id, role) in PartBadges())
		{
			Rect? rect5 = ObjectScreenRect(id);
			if (!rect5.HasValue)
			{
				continue;
			}
			Rect value3 = rect5.GetValueOrDefault();
			// A badge takes its own index if the part is a drop target; a drag item falls back to
			// the index of its first target id; anything unresolved is drawn grey.
			int num2 = spec.DropTargets.ToList().FindIndex((NortaRo.Core.Model.DropTarget x) => x.ObjectId == id);
			if (num2 < 0)
			{
				DragItem dragItem = spec.DragItems.FirstOrDefault((DragItem x) => x.ObjectId == id);
				if (dragItem != null && dragItem.TargetIds != null && dragItem.TargetIds.Count >= 1)
				{
					string first = dragItem.TargetIds[0];
					num2 = spec.DropTargets.ToList().FindIndex((NortaRo.Core.Model.DropTarget x) => x.Id == first);
				}
			}
			Color color2 = ((num2 >= 0) ? DragDropVisual.PairColor(num2) : Color.FromRgb(107, 114, 128));
			FormattedText text = new FormattedText(role, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, 10.0, Brushes.White, VisualTreeHelper.GetDpi(_overlay).PixelsPerDip);
			// The badge sits inside the object's bottom-left corner, 2 px in and 4 px above the
			// bottom, with 4 px of padding left of the text and 1 px above it.
			Rect rect6 = new Rect(value3.X + 2.0, value3.Bottom - text.Height - 4.0, text.Width + 8.0, text.Height + 2.0);
			dc.DrawRoundedRectangle(new SolidColorBrush(color2), null, rect6, 3.0, 3.0);
			dc.DrawText(text, new Point(rect6.X + 4.0, rect6.Y + 1.0));
		}
		// The DPI depends only on the overlay visual, so it is read once for all hover labels.
		double pixelsPerDip = VisualTreeHelper.GetDpi(_overlay).PixelsPerDip;
		foreach (var (targetId, status) in DragOverHints())
		{
			int num3 = spec.DropTargets.ToList().FindIndex((NortaRo.Core.Model.DropTarget x) => x.ObjectId == targetId);
			if (num3 < 0)
			{
				continue;
			}
			Rect? rect7 = ObjectScreenRect(targetId);
			if (rect7.HasValue)
			{
				Rect value4 = rect7.GetValueOrDefault();
				Color color3 = DragDropVisual.PairColor(num3);
				// Highlighted targets get a filled label with white text; the others get a
				// translucent white label with a dashed border and coloured text.
				string label = (status ? "Drag Over" : "No Drag Over state");
				FormattedText text2 = new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace, 10.0, status ? Brushes.White : new SolidColorBrush(color3), pixelsPerDip);
				// The label sits just above the target; if that would put it above the surface top
				// (Y below 0), it moves inside the target, 2 px below its top edge.
				Rect rect8 = new Rect(value4.X, value4.Y - text2.Height - 4.0, text2.Width + 8.0, text2.Height + 2.0);
				if (rect8.Y < 0.0)
				{
					rect8.Y = value4.Y + 2.0;
				}
				dc.DrawRoundedRectangle(status ? new SolidColorBrush(color3) : new SolidColorBrush(Color.FromArgb(220, byte.MaxValue, byte.MaxValue, byte.MaxValue)), status ? null : new Pen(new SolidColorBrush(color3), 1.0) { DashStyle = DashStyles.Dash }, rect8, 3.0, 3.0);
				dc.DrawText(text2, new Point(rect8.X + 4.0, rect8.Y + 1.0));
			}
		}
	}

	/// <summary>
	///     The object parts of the selected drag/drop question with their roles: each drag
	///     item and each drop target that has a role. Other questions have none.
	/// </summary>
	public IReadOnlyList<(string ObjectId, string Role)> PartBadges()
	{
		QuizQuestionObject qo;
		QuestionSpec spec;
		if (Selection == null || Selection.Count != 1 || (qo = Selection.Primary as QuizQuestionObject) == null || (spec = qo.Spec) == null || !FreeformQuestion.IsObjectDragDrop(qo))
		{
			return Array.Empty<(string, string)>();
		}

		// Drag item ids come first, then drop target ids; duplicates are dropped, null ids are
		// removed by OfType<string>, and only ids for which FreeformParts.RoleOf returns a role
		// are kept.
		return (from id in (from d in spec.DragItems select d.ObjectId).Concat(from t in spec.DropTargets select t.ObjectId).Distinct().OfType<string>()
			select (ObjectId: id, Role: FreeformParts.RoleOf(qo, id))
			into x
			where x.Role != null
			select (x.ObjectId, x.Role)).ToList();
	}

	/// <summary>Bounds of an object's scene node on the current slide, or null when it has none.</summary>
	public Rect? ObjectBounds(SlideObject o)
	{
		if (!_nodeMap.TryGetValue(o, out var node))
		{
			return null;
		}
		return node.Rect;
	}

	/// <summary>
	/// Scans the node map linearly and returns the first object with this id, with its node rect as
	/// a Box, or null; it serves as the lookup that DropPreview uses to place objects.
	/// </summary>
	private (SlideObject O, FreeformParts.Box B)? ObjectBox(string id)
	{
		foreach (var (o, node) in _nodeMap)
		{
			if (o.Id == id)
			{
				return (o, new FreeformParts.Box(node.Rect.X, node.Rect.Y, node.Rect.Width, node.Rect.Height));
			}
		}
		return null;
	}

	/// <summary>
	/// Each landing becomes (moved object id, target index, rect); the index picks the fill colour
	/// in the overlay.
	/// </summary>
	private IEnumerable<(string MovedId, int Target, Rect Screen)> ObjectDropLandings(QuizQuestionObject q)
	{
		return from l in FreeformParts.DropPreview(q, ObjectBox)
			select (m: l.Item.ObjectId, target: l.Target, screen: new Rect(l.At.X, l.At.Y, l.At.Width, l.At.Height));
	}

	/// <summary>
	///     In-editor snap preview for the selected question: one rect per moved object, where
	///     releasing it lands.
	/// </summary>
	public IReadOnlyList<(string MovedId, Rect Screen)> ObjectDropPreview()
	{
		QuizQuestionObject qo;
		if (Selection == null || Selection.Count != 1 || (qo = (Selection.Primary as QuizQuestionObject)) == null)
		{
			return new List<(string, Rect)>();
		}
		// The target index is dropped here, and there is no drag/drop check, so this returns
		// whatever DropPreview yields for the question.
		return ObjectDropLandings(qo).Select(((string MovedId, int target, Rect screen) l) => (l.MovedId, l.screen)).ToList();
	}

	/// <summary>Authoring-only preview for drop targets that distinguish Drag Over from No Drag Over.</summary>
	public IReadOnlyList<(string TargetId, bool Highlighted)> DragOverHints()
	{
		QuizQuestionObject qo;
		Slide slide;
		if (Selection == null || Selection.Count != 1 || (qo = (Selection.Primary as QuizQuestionObject)) == null || (slide = Slide) == null)
		{
			return new List<(string, bool)>();
		}
		// Targets are reduced to their ObjectId, which the overlay matches against DropTargets to
		// find the colour index.
		return FreeformParts.DragOverStates(qo, slide).Select(((NortaRo.Core.Model.DropTarget Target, bool Highlighted) x) => (x.Target.ObjectId, x.Highlighted)).ToList();
	}

	/// <summary>
	/// Scales the centre-to-target vector so the point lands on the rect border: each axis factor
	/// is half the extent divided by that component, the smaller one wins, and a cap of 1 keeps the
	/// point from passing `to`. For rect (0,0,100,100), c (50,50) and to (150,150), both factors
	/// are 0.5, giving the corner (100,100). A near-zero axis counts as infinite, and a zero-length
	/// vector returns c.
	/// </summary>
	private static Point EdgeToward(Rect r, Point c, Point to)
	{
		Vector vector = to - c;
		if (vector.Length < 1E-06)
		{
			return c;
		}
		double num = ((Math.Abs(vector.X) < 1E-09) ? double.PositiveInfinity : (r.Width / 2.0 / Math.Abs(vector.X)));
		double num2 = ((Math.Abs(vector.Y) < 1E-09) ? double.PositiveInfinity : (r.Height / 2.0 / Math.Abs(vector.Y)));
		return c + vector * Math.Min(1.0, Math.Min(num, num2));
	}

	public Button? EditButton
	{
		get
		{
			// The button stays in _editButton after UpdateEditButton removes it from the host, so
			// it is reported only while it has a parent, that is, while it is shown.
			if (_editButton?.Parent == null)
			{
				return null;
			}
			return _editButton;
		}
	}

	private void UpdateEditButton()
	{
		SlideObject slideObject = ((Selection != null && Selection.Count == 1) ? Selection.Primary : null);
		CanvasEditButton entry = ((slideObject == null) ? null : CanvasEditButtons.For(slideObject));
		// The button is hidden while a gesture other than Pending runs, during text editing, crop
		// mode, preview or timeline playback.
		bool flag = _gesture != null && _gesture!.Kind != GestureKind.Pending || IsEditingText || _cropMode || IsPreviewing || IsTimelinePlayback;
		if (slideObject == null || entry == null || flag || !_nodeMap.TryGetValue(slideObject, out var value))
		{
			if (_editButton != null)
			{
				_editorHost.Children.Remove(_editButton);
			}
			return;
		}
		if (_editButton == null)
		{
			_editButton = CreateEditButton();
		}
		ApplyEditButtonEntry(_editButton, entry);
		_editButton.CommandParameter = slideObject;
		if (!_editorHost.Children.Contains(_editButton))
		{
			_editorHost.Children.Add(_editButton);
		}
		// The button goes 12 px right of the rotated bounds. If the 34-px button would pass the
		// surface width, it moves to 12 px inside the right edge, but never left of the object's
		// left edge: with Right 780 and width 800, 826 > 800 gives max(Left, 734). The top is
		// clamped to 0.
		Rect r = ToSurface(TransformMath.RotatedBounds(value.Rect, value.Rotation));
		double num = r.Right + 12.0;
		if (!double.IsNaN(_surface.Width) && num + 34.0 > _surface.Width)
		{
			num = Math.Max(r.Left, r.Right - 34.0 - 12.0);
		}
		Canvas.SetLeft(_editButton, num);
		Canvas.SetTop(_editButton, Math.Max(0.0, r.Top));
		Panel.SetZIndex(_editButton, 90);
	}

	private static void ApplyEditButtonEntry(Button b, CanvasEditButton entry)
	{
		// Tag records the entry last applied; the same entry instance skips resetting the tooltip,
		// icon and automation properties on each update.
		if (b.Tag == entry)
		{
			return;
		}
		b.Tag = entry;
		b.ToolTip = entry.ToolTip;
		((Image)b.Content).Source = Application.Current?.TryFindResource(entry.Icon) as ImageSource;
		AutomationProperties.SetName(b, entry.Name);
		AutomationProperties.SetAutomationId(b, entry.AutomationId);
	}

	/// <summary>
	/// Built once and reused; the command target comes from CommandParameter, which
	/// UpdateEditButton sets to the selected object.
	/// </summary>
	private static Button CreateEditButton()
	{
		Image content = new Image
		{
			Width = 20.0,
			Height = 20.0
		};
		RenderOptions.SetBitmapScalingMode(content, BitmapScalingMode.HighQuality);
		return new Button
		{
			Width = 34.0,
			Height = 34.0,
			Padding = new Thickness(0.0),
			Content = content,
			Command = EditObjectCommand,
			Cursor = Cursors.Hand,
			Focusable = false,
			Background = Brushes.White,
			BorderBrush = new SolidColorBrush(Color.FromRgb(37, 99, 235)),
			BorderThickness = new Thickness(1.5),
			Template = EditButtonTemplate(),
			Effect = new DropShadowEffect
			{
				BlurRadius = 6.0,
				ShadowDepth = 1.0,
				Opacity = 0.3
			}
		};
	}

	private static ControlTemplate EditButtonTemplate()
	{
		ControlTemplate controlTemplate = new ControlTemplate(typeof(Button));
		FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(Border), "Chrome");
		// A radius of 17, half the 34-px size, makes the chrome round; the border is named
		// "Chrome" so the hover trigger below can set its background.
		frameworkElementFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(17.0));
		frameworkElementFactory.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
		frameworkElementFactory.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
		frameworkElementFactory.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
		FrameworkElementFactory frameworkElementFactory2 = new FrameworkElementFactory(typeof(ContentPresenter));
		frameworkElementFactory2.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
		frameworkElementFactory2.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
		frameworkElementFactory.AppendChild(frameworkElementFactory2);
		controlTemplate.VisualTree = frameworkElementFactory;
		System.Windows.Trigger trigger = new System.Windows.Trigger
		{
			Property = UIElement.IsMouseOverProperty,
			Value = true
		};
		trigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(219, 234, 254)), "Chrome"));
		controlTemplate.Triggers.Add(trigger);
		return controlTemplate;
	}

	public event EventHandler? EditPointsModeChanged;

	/// <summary>
	///     Toggles point-handle editing for the selected freeform shape. It stays bound to the
	///     shape it was turned on for; with another selection it reads as off.
	/// </summary>
	public bool EditPointsMode
	{
		get
		{
			// Reads as on only while the mode flag is set and the current selection is still the
			// shape the mode was bound to.
			return _editPointsMode && EditablePointsShape() != null;
		}
		set
		{
			// ignoreMode checks the current selection whatever the mode. A change applies when
			// on/off flips or when the mode is turned on for a different shape; setting the same
			// state does nothing and raises no event.
			bool flag = value && EditablePointsShape(ignoreMode: true) != null;
			if (flag != _editPointsMode || (flag && EditablePointsShape(ignoreMode: true) != _editPointsShape))
			{
				_editPointsMode = flag;
				_editPointsShape = (flag ? EditablePointsShape(ignoreMode: true) : null);
				SelectedPoint = null;
				_pointMenuSegment = null;
				_overlay.InvalidateVisual();
				this.EditPointsModeChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>(figure, point index) of the highlighted point, or null.</summary>
	public (int Figure, int Point)? SelectedPoint { get; set; }

	private ShapeObject? EditablePointsShape(bool ignoreMode = false)
	{
		if (!ignoreMode && !_editPointsMode)
		{
			return null;
		}
		// Only an unlocked freeform shape with outline data qualifies, and its node must have
		// Placement 0.
		if (Selection == null || Selection.Count != 1 || !(Selection.Primary is ShapeObject { Shape: ShapeKind.Freeform, Freeform: not null } result) || result.Locked)
		{
			return null;
		}
		if (!ignoreMode && result != _editPointsShape)
		{
			return null;
		}
		if (!_nodeMap.TryGetValue(result, out var value) || value.Placement != 0)
		{
			return null;
		}
		return result;
	}

	private static List<FreeformFigure> FiguresOf(ShapeObject s)
	{
		// Figures are parsed from the outline data string on each call.
		return FreeformEdit.Parse(s.Freeform.D);
	}

	/// <summary>
	/// Outline points go to slide space through the frame, then to surface space; ScreenToOutline
	/// follows the same path in reverse.
	/// </summary>
	private Point PointScreen(FreeformEdit.Frame f, PointD p)
	{
		PointD pointD = f.ToSlide(p);
		return ToSurface(new Point(pointD.X, pointD.Y));
	}

	private PointD ScreenToOutline(FreeformEdit.Frame f, Point screen)
	{
		Point point = ToSlide(screen);
		return f.ToOutline(new PointD(point.X, point.Y));
	}

	private static double Dist(Point a, Point b)
	{
		return (a - b).Length;
	}

}
