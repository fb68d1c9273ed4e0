/*
 * UI-level tests that drive the started program through an EditorSession, using the toolbar,
 * sidebar, inspector, modal and canvas the way a user would. Each test starts from the loaded
 * example board of nine parts, with the check that loading queues already finished.
 * XDG_DOCUMENTS_DIR points at a folder under the session's folder, so exports can be read back,
 * and Dispose restores it. Design-rule runs go through a hand-pumped synchronization context, so
 * results posted back are applied before the test reads them. Exported files are found by parsing
 * the "Saved ..." status.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Messaging;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// Design-rule check, exports and board outline on the started program. Exports land in
/// the user's Documents folder, here one under the test's folder (XDG_DOCUMENTS_DIR names it).
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class DrcExportOutlineTests : IDisposable
{
    // The last edge is a relative step, as SVG editors often write it.
    private const string Outline = "M0 0 L80 0 l-80 60 Z";

    /// <summary>
    /// A new session for each test, since xUnit builds a fresh instance per test.
    /// </summary>
    private readonly EditorSession _editor = new();
    /// <summary>
    /// The variable's earlier value, possibly null, kept so Dispose can put it back.
    /// </summary>
    private readonly string? _documentsBefore = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");

    public DrcExportOutlineTests()
    {
        // Set before the example loads and before any export, so exported files land in the test's
        // Documents folder.
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Documents);
        _editor.Sidebar.LoadExampleCommand.Execute(null);
        Assert.Equal(9, Main.Components.Count);
        // Loading starts the delayed check; it is let finish so it does not run into a test.
        Main.PendingDelayedDrcTask!.Wait();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _documentsBefore);
        _editor.Dispose();
    }

    private MainViewModel Main => _editor.Main;
    private ModalViewModel Modal => Main.ModalViewModel!;
    private string Documents => Path.Combine(_editor.Folder, "Documents");

    /// <summary>
    /// Polls for up to ten seconds. On timeout, the failure text is what() evaluated at that
    /// moment, usually the current status.
    /// </summary>
    private static void Until(Func<bool> done, Func<string> what) =>
        Assert.True(SpinWait.SpinUntil(done, TimeSpan.FromSeconds(10)), what());

    /// <summary>
    /// Clicks a DRC button on a UI thread as a platform has one: the check's result is posted back
    /// to this thread and applied here, so the report opened by the same click is built first.
    /// </summary>
    private void RunDrc(System.Windows.Input.ICommand command)
    {
        var previous = SynchronizationContext.Current;
        var uiThread = new UiThread();
        // The context is set only around this click, so the command's posted continuations queue
        // here. The previous context is restored even if an assertion throws.
        SynchronizationContext.SetSynchronizationContext(uiThread);
        try
        {
            command.Execute(null);
            // Runs posted work on this thread until the running flag drops.
            uiThread.RunUntil(() => !Main.IsDrcRunning);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    private sealed class UiThread : SynchronizationContext
    {
        /// <summary>
        /// Posts are queued, not run at once, so they execute in order on the test thread inside
        /// RunUntil.
        /// </summary>
        private readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback, object?)> _posted = new();

        public override void Post(SendOrPostCallback d, object? state) => _posted.Add((d, state));

        public void RunUntil(Func<bool> done)
        {
            while (!done())
            {
                // Waits up to ten seconds for each item. If the flag is still set and nothing
                // arrives, the test fails instead of hanging.
                Assert.True(_posted.TryTake(out var work, TimeSpan.FromSeconds(10)), "nothing posted back");
                work.Item1(work.Item2);
            }
        }
    }

    /// <summary>Clicks an export button and returns the file the status names as saved.</summary>
    private string Export(System.Windows.Input.ICommand command, string extension)
    {
        // The status must be exactly "Saved " plus ZenteVia_PCB_ or ZenteVia_Gerber_, eight
        // digits, an underscore, six digits and the extension. Group 1 is the file name, which is
        // joined to Documents.
        var saved = new Regex(@"^Saved (ZenteVia_(PCB|Gerber)_\d{8}_\d{6}\." + extension + ")$");
        command.Execute(null);
        Until(() => saved.IsMatch(Main.StatusMessage), () => Main.StatusMessage);
        return Path.Combine(Documents, saved.Match(Main.StatusMessage).Groups[1].Value);
    }

    private static string GerberOutline(string zipFile)
    {
        using var zip = ZipFile.OpenRead(zipFile);
        // The zip must hold exactly these three entries, in this order. The GKO entry carries the
        // board outline whose coordinates the tests search.
        Assert.Equal(["ZenteVia_PCB.GTL", "ZenteVia_PCB.GKO", "ZenteVia_PCB.DRL"], zip.Entries.Select(e => e.Name));
        using var reader = new StreamReader(zip.GetEntry("ZenteVia_PCB.GKO")!.Open());
        return reader.ReadToEnd();
    }

    /// <summary>Chooses the file in the host's file dialog and clicks "Upload outline" in the settings.</summary>
    private void UploadOutline(string svgContent)
    {
        var file = Path.Combine(_editor.Folder, "outline.svg");
        File.WriteAllText(file, svgContent);
        _editor.Host.FilePicker.ChosenFile = file;
        Modal.UploadBoardOutlineCommand.Execute(null);
        // Both the success status and the refusal status contain "SVG", so the wait ends either
        // way and the test then checks which one it got.
        Until(() => Main.StatusMessage.Contains("SVG"), () => Main.StatusMessage);
    }

    [Fact]
    public void Drc_from_toolbar_inspector_and_report_marks_lists_and_counts_violations_and_clear_removes_them()
    {
        // Clearing first resets the markers, invalid traces, inspector list and status to idle, so
        // everything counted after the run comes from that run alone.
        Modal.ClearViolationsCommand.Execute(null);
        Assert.Empty(_editor.Canvas.ViolationMarkers);
        Assert.Empty(_editor.Canvas.InvalidTraceIds);
        Assert.Empty(_editor.Inspector.DrcErrorItems);
        Assert.Equal(DrcStatus.Idle, Main.DrcStatus);

        RunDrc(_editor.Toolbar.RunDrcCommand);

        Assert.Equal(DrcStatus.Fail, Main.DrcStatus);
        var count = Main.DrcMessages.Count;
        Assert.Equal($"DRC failed: {count} violations found", Main.StatusMessage);
        // Each message has exactly one canvas marker.
        Assert.Equal(count, _editor.Canvas.ViolationMarkers.Count);
        Assert.NotEmpty(_editor.Canvas.InvalidTraceIds);
        Assert.Equal(Main.DrcMessages, _editor.Inspector.DrcErrorItems.Select(i => i.Message));
        Assert.Equal(Main.DrcMessages, Modal.DrcMessages);
        // The toolbar's run also opens the report.
        Assert.Contains(_editor.Host.Pages(_editor.Host.Windows[0]), p => p is DrcCheckPage);

        // The inspector's button and the report's button are each run after a clear, and each must
        // find the same number of violations.
        foreach (var run in new[] { _editor.Inspector.RunDrcCommand, Modal.RunDrcCommand })
        {
            Modal.ClearViolationsCommand.Execute(null);
            RunDrc(run);
            Assert.Equal(count, Main.DrcMessages.Count);
            Assert.Equal(count, _editor.Inspector.DrcErrorItems.Count);
        }
    }

    [Fact]
    public void Drc_from_toolbar_reports_overlapping_parts_and_a_trace_across_an_unrelated_body()
    {
        // An empty project with resistors placed by hand. R1 and R2 are 2 mm apart and overlap. A
        // trace at y 25 from the left part to the right part crosses the middle part at x 40. A
        // trace at y 45 has nothing in its way.
        _editor.Sidebar.NewProjectCommand.Execute(null);
        var canvas = _editor.Canvas;
        PCBComponent Place(float x, float y)
        {
            canvas.PlaceComponentAtPoint("resistor", new Vector2(x, y));
            return Main.Components[^1];
        }
        // Global position of a pin named "partId.pinId".
        Vector2 Pin(PCBComponent part, string pin) => Main.GetPin($"{part.Id}.{pin}")!.GlobalPos!.Value;
        Trace Route(PCBComponent from, PCBComponent to)
        {
            // With shift held, a press on one pin and a release on another adds a trace, which
            // Route returns as the last trace.
            canvas.IsShiftDown = true;
            canvas.HandlePointerDown(Pin(from, "2"));
            canvas.HandlePointerMove(Pin(to, "1"));
            canvas.HandlePointerUp(Pin(to, "1"));
            canvas.IsShiftDown = false;
            // A new trace starts a check at once; it is let finish so no two runs overlap.
            Until(() => !Main.IsDrcRunning, () => "check after routing");
            return Main.Traces[^1];
        }

        var (r1, r2) = (Place(10, 10), Place(12, 10));
        var (left, middle, right) = (Place(20, 25), Place(40, 25), Place(60, 25));
        var across = Route(left, right);
        var clear = Route(Place(20, 45), Place(60, 45));
        // The check started by the placements is let finish and cleared, so only the toolbar's run reports.
        Main.TriggerDelayedDrc(0);
        Main.PendingDelayedDrcTask!.Wait();
        Modal.ClearViolationsCommand.Execute(null);

        RunDrc(_editor.Toolbar.RunDrcCommand);

        // The check's messages are in French. The overlap marker sits at the midpoint of the two
        // parts, (11, 10), and the crossing marker at the crossed part's position.
        Assert.Contains($"Components '{r1.Name}' et '{r2.Name}' se chevauchent", Main.DrcMessages);
        Assert.Contains((r1.Position + r2.Position) * 0.5f, _editor.Canvas.ViolationMarkers);
        Assert.Contains($"Trace '{across.Id}' passe trop près de '{middle.Name}'", Main.DrcMessages);
        Assert.Contains(middle.Position, _editor.Canvas.ViolationMarkers);
        // The unobstructed trace appears in no message.
        Assert.DoesNotContain(Main.DrcMessages, m => m.Contains($"'{clear.Id}'"));
    }

    [Fact]
    public async Task An_edit_starts_the_delayed_check_by_itself()
    {
        Main.SelectItemCommand.Execute("T1");
        // Setting a 0.1 mm width on the selected trace is an edit, and an edit queues the delayed
        // check. Awaiting its task is enough, with no click and no pumping.
        _editor.Inspector.TraceWidth = 0.1f;

        await Main.PendingDelayedDrcTask!;

        Assert.Equal(DrcStatus.Fail, Main.DrcStatus);
        Assert.Contains("T1", Main.InvalidTraceIds);
        Assert.Contains(Main.DrcMessages, m => m.Contains("'T1'"));
    }

    [Fact]
    public void Exports_from_the_sidebar_and_the_export_dialog_write_the_open_board()
    {
        var sidebar = _editor.Sidebar;
        var t1Start = Main.GetPin(Main.Traces[0].FromPinId)!.GlobalPos!.Value;
        // Each format is exported once from the sidebar and once from the export dialog. The
        // dialog is opened by a messenger request and must close after its export.
        foreach (var fromDialog in new[] { false, true })
        {
            System.Windows.Input.ICommand Button(Func<System.Windows.Input.ICommand> sidebarButton, Func<System.Windows.Input.ICommand> dialogButton)
            {
                if (!fromDialog) return sidebarButton();
                Main.Messenger.Send(new RequestShowModalMessage(ModalType.Export));
                Assert.True(Modal.IsExportDialogVisible);
                return dialogButton();
            }

            var svg = File.ReadAllText(Export(Button(() => sidebar.ExportSvgCommand, () => Modal.ExportSvgCommand), "svg"));
            // The example board is 110 by 76 mm, the same size the last test asserts, and the
            // SVG's viewBox matches it.
            Assert.Contains("viewBox=\"0 0 110 76\"", svg);

            var gerber = Export(Button(() => sidebar.ExportGerberCommand, () => Modal.ExportGerberCommand), "zip");
            // The corner (110, 76) appears as 110000000 and 76000000, which is millimetres scaled
            // by a million.
            Assert.Contains("X110000000Y76000000D01*", GerberOutline(gerber));

            var gcode = File.ReadAllLines(Export(Button(() => sidebar.ExportGrblCommand, () => Modal.ExportGrblCommand), "nc"));
            // One rapid move to the start of each trace, then the return home.
            var rapids = gcode.Where(l => l.StartsWith("G0 X")).ToList();
            // Seventeen traces plus the return home give 18 rapid moves.
            Assert.Equal(18, rapids.Count);
            // The first rapid goes to T1's start pin, printed with at most three decimals in
            // invariant culture.
            Assert.Equal(FormattableString.Invariant($"G0 X{t1Start.X:0.###} Y{t1Start.Y:0.###}"), rapids[0]);
            Assert.False(Modal.IsExportDialogVisible);
        }
    }

    [Fact]
    public void Uploaded_outline_sizes_the_board_is_drawn_and_exported_and_clearing_and_both_undos_work()
    {
        // Starts from an empty project, with the check it queues already finished.
        _editor.Sidebar.NewProjectCommand.Execute(null);
        Main.PendingDelayedDrcTask!.Wait();

        // From (80, 0), the relative l-80 60 reaches (0, 60), so the outline is the triangle (0,
        // 0), (80, 0), (0, 60).
        UploadOutline($"<svg xmlns=\"http://www.w3.org/2000/svg\"><path d=\"{Outline}\" id=\"board\"/></svg>");

        Assert.Equal("SVG board outline uploaded.", Main.StatusMessage);
        // The board takes the outline's 80 by 60 bounds, and the canvas keeps the path text
        // verbatim.
        Assert.Equal((80f, 60f), (Main.BoardWidth, Main.BoardHeight));
        Assert.Equal(Outline, _editor.Canvas.BoardOutlinePath);
        // The canvas draws the triangle: its long edge, not the rectangle's right edge.
        using (var image = SkiaSharp.SKBitmap.Decode(Assert.Single(_editor.Host.WriteScreens(_editor.Folder))))
        {
            // Converts board millimetres to screen pixels with the viewport's scale and offset,
            // then looks for a strongly green pixel in the 5 by 5 square around that point.
            bool GreenNear(float x, float y)
            {
                var vp = Main.Viewport;
                int sx = (int)(x * vp.Scale + vp.X), sy = (int)(y * vp.Scale + vp.Y);
                return Enumerable.Range(-2, 5).SelectMany(dx => Enumerable.Range(-2, 5).Select(dy => image.GetPixel(sx + dx, sy + dy)))
                    .Any(p => p.Green > 100 && p.Green > p.Red + 60);
            }

            // The long edge from (80, 0) to (0, 60) passes through (40, 30). A line at (80, 30)
            // would only be drawn on a rectangle's right edge.
            Assert.True(GreenNear(40f, 30f));
            Assert.False(GreenNear(80f, 30f));
        }

        var outline = GerberOutline(Export(_editor.Sidebar.ExportGerberCommand, "zip"));
        // The GKO holds the triangle's corners and not the rectangle's corner (80, 60).
        Assert.Contains("X80000000Y0D01*", outline);
        Assert.Contains("X0Y60000000D01*", outline);
        Assert.DoesNotContain("X80000000Y60000000", outline);

        Modal.ClearBoardOutlineCommand.Execute(null);
        Assert.Null(_editor.Canvas.BoardOutlinePath);
        // After clearing, the board keeps its 80 by 60 size, and the plain rectangle outline
        // reaches (80, 60).
        Assert.Contains("X80000000Y60000000D01*", GerberOutline(Export(_editor.Sidebar.ExportGerberCommand, "zip")));

        // Upload and clear are separate undo steps. The first undo brings the outline back. The
        // second removes it and restores the new project's 50.8 by 50.8 mm size.
        _editor.Toolbar.UndoCommand.Execute(null);
        Assert.Equal(Outline, Main.BoardOutlinePath);
        _editor.Toolbar.UndoCommand.Execute(null);
        Assert.Null(Main.BoardOutlinePath);
        Assert.Equal((50.8f, 50.8f), (Main.BoardWidth, Main.BoardHeight));
    }

    [Fact]
    public void An_svg_without_a_path_is_refused_with_a_status_message()
    {
        // A lone rect is refused: the board keeps the example's 110 by 76 size, no outline is set
        // and no undo step is recorded.
        UploadOutline("<svg xmlns=\"http://www.w3.org/2000/svg\"><rect width=\"80\" height=\"60\"/></svg>");

        Assert.Equal("No <path d=\"...\"> found in SVG.", Main.StatusMessage);
        Assert.Equal((110f, 76f), (Main.BoardWidth, Main.BoardHeight));
        Assert.Null(Main.BoardOutlinePath);
        Assert.False(Main.CanUndo);
    }
}
