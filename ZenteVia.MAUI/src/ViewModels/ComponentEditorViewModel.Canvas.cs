/*
 * Places new shapes where the user clicks and generates pin labels. PlaceShape snaps the point to
 * the 2.54 grid, adds a default-sized shape for the active tool and, for pads and pins, advances
 * PinLabel through IncrementPinLabel, which LoadFromDefinition also uses after loading.
 */
using System.Linq;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using CommunityToolkit.Mvvm.Input;

namespace ZenteVia.MAUI.ViewModels;

public partial class ComponentEditorViewModel
{
    /// <summary>
    /// Each body tool first removes the existing rect, circle and cut-circle bodies, so only one
    /// body remains, and records the matching outline.
    /// </summary>
    public void PlaceShape(Vector2 worldPoint)
    {
        if (string.IsNullOrWhiteSpace(SelectedTool)) return;

        var p = SnapToGrid(worldPoint);

        switch (SelectedTool)
        {
            case ToolBodyRect: // Body (Rect)
                Shapes.RemoveWhere(s => s.Kind == ComponentEditorShapeKind.BodyRect || s.Kind == ComponentEditorShapeKind.BodyCircle || s.Kind == ComponentEditorShapeKind.BodyCutCircle);
                Shapes.Add(ComponentEditorShape.BodyRect(p.X, p.Y, (float)Width, (float)Height, 0f, DefaultColor, 2f));
                this.Outline = OutlineModel.Rectangle;
                break;

            case ToolBodyCircle: // Body (Circle)
                Shapes.RemoveWhere(s => s.Kind == ComponentEditorShapeKind.BodyRect || s.Kind == ComponentEditorShapeKind.BodyCircle || s.Kind == ComponentEditorShapeKind.BodyCutCircle);
                // Round bodies take the larger dimension as diameter, so 40×20 gives 40.
                var diam1 = (float)System.Math.Max(Width, Height);
                Shapes.Add(ComponentEditorShape.BodyCircle(p.X, p.Y, diam1, 0f, DefaultColor, 2f, diam1));
                this.Outline = OutlineModel.Circle;
                break;

            case ToolBodyCutCircle: // Body (Rounded With Cutting Corner)
                Shapes.RemoveWhere(s => s.Kind == ComponentEditorShapeKind.BodyRect || s.Kind == ComponentEditorShapeKind.BodyCircle || s.Kind == ComponentEditorShapeKind.BodyCutCircle);
                var diam2 = (float)System.Math.Max(Width, Height);
                Shapes.Add(ComponentEditorShape.BodyCutCircle(p.X, p.Y, diam2, 0f, DefaultColor, 2f, diam2));
                this.Outline = OutlineModel.CutCircle;
                break;

            case ToolSmdPad: // SMD Pad
                // Pads are placed at 4×2 with the current label, and the label is then advanced
                // for the next pin.
                Shapes.Add(ComponentEditorShape.SmdPad(p.X, p.Y, 4, 2, PinLabel, 0f, LibrarySmdPadColor, 0f));
                PinLabel = IncrementPinLabel(PinLabel);
                break;

            case ToolThtHole: // THT Pin
                // Placing a through-hole pin switches the component to TH. The pad is four times
                // the hole but at least 8, so hole 1 gives 8 and hole 2.5 gives 10.
                this.MountType = MountType.TH;
                var holeDiam = (float)(HoleDiameter > 0 ? HoleDiameter : 1.0);
                var padDiam = (float)System.Math.Max(holeDiam * 4.0, 8.0);
                Shapes.Add(ComponentEditorShape.ThroughHolePin(p.X, p.Y, padDiam, PinLabel, 0f, DefaultColor, 2f, holeDiam));
                PinLabel = IncrementPinLabel(PinLabel);
                break;

            case ToolLine: // Line
                Shapes.Add(ComponentEditorShape.Line(p.X - 10f, p.Y, p.X + 10f, p.Y, 0f, DefaultColor, 2f));
                break;

            case ToolCurve: // Curve
                Shapes.Add(ComponentEditorShape.Curve(p.X, p.Y, 16f, 16f, 0f, DefaultColor, 2f));
                break;

            case ToolIcNotch: // Notch
                Shapes.Add(ComponentEditorShape.IcNotch(p.X, p.Y, 10, 6, 0f, DefaultColor, 2f));
                break;

            case ToolNamePlaceholder: // Name Placeholder
                Shapes.Add(ComponentEditorShape.NamePlaceholder(p.X, p.Y, string.IsNullOrWhiteSpace(ComponentName) ? "Name" : ComponentName, 0f, DefaultColor, 1f));
                break;

            default:
                // Tools without a case, such as the select tool, place nothing and leave the
                // status message as it was.
                return; // none selected
        }

        StatusMessage = SelectedTool + " shape placed.";
        OnPropertyChanged(nameof(Shapes));
    }

    /// <summary>
    /// Trailing digits are incremented and the prefix kept: "A9" gives "A10" and "12" gives "13". A
    /// single letter moves to the next letter, with "Z" giving "AA" and "z" giving "aa". Anything
    /// else, such as "VCC", is returned unchanged, so the next pin repeats that label.
    /// </summary>
    public string IncrementPinLabel(string current)
    {
        if (string.IsNullOrEmpty(current))
            return "1";

        // Find where the trailing digits start
        var digitStart = -1;
        for (int i = current.Length - 1; i >= 0; i--)
        {
            if (!char.IsDigit(current[i]))
                break;
            digitStart = i;
        }

        if (digitStart != -1)
        {
            var prefix = current.Substring(0, digitStart);
            // A digit run too long for int fails TryParse and falls through to the letter rules
            // below.
            if (int.TryParse(current.Substring(digitStart), out var number))
                return prefix + (number + 1).ToString();
        }

        if (current.Length == 1)
        {
            var c = current[0];
            if (c == 'A' || c == 'a')
                return c == 'A' ? "B" : "b";

            if (c >= 'A' && c <= 'Z')
                return c == 'Z' ? "AA" : ((char)(c + 1)).ToString();

            if (c >= 'a' && c <= 'z')
                return c == 'z' ? "aa" : ((char)(c + 1)).ToString();
        }

        return current;
    }
}
