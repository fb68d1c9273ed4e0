// Stand-in for SkiaSharp.Views.Maui (see README "Stand-ins (stubs/)"): the touch, mouse and wheel input of SKCanvasView.
namespace SkiaSharp.Views.Maui;

public enum SKTouchAction
{
    Entered,
    Pressed,
    Moved,
    Released,
    Cancelled,
    Exited,
    WheelChanged,
}

public enum SKMouseButton
{
    Unknown,
    Left,
    Middle,
    Right,
}

public enum SKTouchDeviceType
{
    Touch,
    Mouse,
    Pen,
}

public class SKTouchEventArgs : EventArgs
{
    public SKTouchEventArgs(long id, SKTouchAction type, SKMouseButton mouseButton, SKTouchDeviceType deviceType, SKPoint location, bool inContact, int wheelDelta)
    {
        Id = id;
        ActionType = type;
        MouseButton = mouseButton;
        DeviceType = deviceType;
        Location = location;
        InContact = inContact;
        WheelDelta = wheelDelta;
    }

    public bool Handled { get; set; }

    public long Id { get; }

    public SKTouchAction ActionType { get; }

    public SKTouchDeviceType DeviceType { get; }

    public SKMouseButton MouseButton { get; }

    public SKPoint Location { get; }

    public bool InContact { get; }

    public int WheelDelta { get; }
}
