using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Requests handled by the main view model; child view models send them instead of calling it.
/// </summary>
public sealed record RequestPlaceComponentMessage(string FootprintId);
public sealed record RequestFocusDrcViolationMessage(int Index);
public sealed record RequestDeleteItemMessage(string? ItemId);
public sealed record RequestRotateSelectedMessage(float Degrees);
public sealed record RequestSetToolMessage(InteractionMode Mode);
public sealed record RequestSelectItemMessage(string ItemId, bool Toggle);
public sealed record RequestSetHoveredItemMessage(string? ItemId);
public sealed record RequestUpdateComponentMessage(PCBComponent Component);
public sealed record RequestUpdateTraceMessage(Trace OldTrace, Trace NewTrace);
public sealed record RequestBulkTraceWidthMessage(float Width);
public sealed record RequestBulkTraceColorMessage(string Color);
public sealed record RequestDeleteComponentInstancesMessage(string FootprintId);
/// <summary>
/// All three settings travel together, so a sender that changes only one must pass the current
/// values of the other two.
/// </summary>
public sealed record RequestUpdateBoardSettingsMessage(float BoardWidth, float BoardHeight, float TraceClearance);
/// <summary>
/// Carries no data; the message type alone is the request.
/// </summary>
public sealed record RequestUploadBoardOutlineMessage;
public sealed record RequestClearBoardOutlineMessage;
