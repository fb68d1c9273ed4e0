using System.IO.Compression;
using System.Xml.Linq;
using ZenteVia.Application.Services;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Components;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Infrastructure.Export;

namespace ZenteVia.Tests;

/// <summary>
/// A 60 x 30 mm board: a resistor turned 90° at (20, 10), whose pin 2 lands at (20, 15.08), and a
/// 4-pin header at (40, 10), whose pin 1 is at (40, 6.19). One 0.4 mm trace joins R1.2 to J1.1.
/// </summary>
public class ExportTests
{
    private static readonly FootprintFactory Footprints = new();
    private static readonly BezierCurveService Bezier = new();
    // Typed as the interfaces, as MainViewModel holds them (the async forms are interface methods).
    private static readonly ISvgExportService Svg = new SvgExportService();
    private static readonly IGerberExportService Gerber = new GerberExportService();
    private static readonly IGrblExportService Grbl = new GrblExportService();
    private const string Outline = "M0 0 L60 0 L60 30 L0 30 Z";

    private static readonly PCBComponent[] Parts =
    [
        PCBComponent.Create("R1", "resistor", "R1", new Vector2(20, 10)) with { Rotation = 90 },
        PCBComponent.Create("J1", "header", "J1", new Vector2(40, 10)),
    ];

    /// <summary>
    /// The 0.4 mm width becomes the copper aperture "C,0.4".
    /// </summary>
    private static readonly Trace[] Traces = [Trace.Create("T1", "R1.2", "J1.1", 0.4f)];

    [Fact]
    public async Task Svg_holds_board_components_pins_and_trace_path()
    {
        var svg = XElement.Parse(await Svg.ExportToSvgAsync(60, 30, Parts, Traces, Footprints, Bezier));
        var byId = svg.Descendants().Where(e => e.Attribute("id") != null).ToDictionary(e => (string)e.Attribute("id")!);

        Assert.Equal("60", (string?)byId["board"].Attribute("width"));
        Assert.Contains(byId["R1"].Descendants(), e => e.Name.LocalName == "rect"); // resistor body shape
        Assert.All(new[] { "R1.1", "R1.2", "J1.1", "J1.2", "J1.3", "J1.4" }, id => Assert.Equal("pin-io", (string?)byId[id].Attribute("class")));
        // Each pin's transform carries its part's rotation.
        Assert.Equal("translate(20 15.08) rotate(90)", (string?)byId["R1.2"].Attribute("transform"));
        // Horizontal span of 20 mm: each handle reaches 45 % (9 mm) along X from its end.
        Assert.Equal("M 20 15.08 C 29 15.08 31 6.19 40 6.19", (string?)byId["T1"].Attribute("d"));
    }

    [Fact]
    public async Task Gerber_zip_flashes_pads_draws_trace_and_lists_drills()
    {
        var bundle = await Gerber.ExportAsync(60, 30, Parts, Traces, Footprints, Bezier);
        // Entry names come from the base "B"; this check sorts them, so their order is not tested
        // here.
        using var zip = new ZipArchive(new MemoryStream(bundle.CreateZipArchive("B")));

        Assert.Equal(new[] { "B.DRL", "B.GKO", "B.GTL" }, zip.Entries.Select(e => e.FullName).Order());
        var copper = bundle.CopperGerber;
        Assert.Contains("X20000000Y4920000D03*", copper);
        Assert.Contains("X20000000Y15080000D03*", copper);
        Assert.Contains("X40000000Y6190000D03*", copper);
        // Six flashes: two resistor pins and four header pins.
        Assert.Equal(6, copper.Split('\n').Count(l => l.TrimEnd().EndsWith("D03*")));
        Assert.Contains("C,0.4*%", copper);
        // D02 moves to the start without drawing and D01 draws to the end, so the end must come
        // after the start.
        int start = copper.IndexOf("X20000000Y15080000D02*", StringComparison.Ordinal);
        Assert.True(start > 0 && copper.IndexOf("X40000000Y6190000D01*", start, StringComparison.Ordinal) > start);
        Assert.Contains("T01C0.80", bundle.DrillFile);
        Assert.Contains("T02C1.00", bundle.DrillFile);
    }

    [Fact]
    public async Task Grbl_starts_with_header_and_cuts_from_pin_to_pin()
    {
        var gcode = await Grbl.ExportToGrblAsync(60, 30, Parts, Traces, Footprints, Bezier);
        var lines = gcode.Split('\n', StringSplitOptions.TrimEntries);

        // Millimetre units, then absolute positioning.
        Assert.Equal(new[] { "G21", "G90" }, lines[..2]);
        int move = Array.IndexOf(lines, "G0 X20 Y15.08");
        // Plunges 0.1 mm into the copper at feed 100.
        Assert.Equal("G1 Z-0.1 F100", lines[move + 1]);
        // The plunge, then 29 cutting moves along the curve; the 29th ends on J1.1.
        Assert.Equal("G1 X40 Y6.19", lines[move + 30]);
        Assert.Equal("G0 Z2", lines[move + 31]);
    }

    [Fact]
    public void Board_outline_replaces_the_rectangle_in_every_export()
    {
        var svg = XElement.Parse(Svg.ExportToSvg(60, 30, Parts, Traces, Footprints, Bezier, Outline));
        var board = svg.Descendants().Single(e => (string?)e.Attribute("id") == "board");
        Assert.Equal(("path", Outline), (board.Name.LocalName, (string?)board.Attribute("d")));

        var outline = Gerber.Export(60, 30, Parts, Traces, Footprints, Bezier, Outline).OutlineGerber;
        // The aperture must be defined before it is selected.
        Assert.True(outline.IndexOf("%ADD10", StringComparison.Ordinal) < outline.IndexOf("D10*", StringComparison.Ordinal));
        Assert.Contains("X60000000Y30000000D01*", outline);

        var gcode = Grbl.ExportToGrbl(60, 30, Parts, Traces, Footprints, Bezier, null, Outline);
        // The outline is cut 1.6 mm deep, not at the trace depth of 0.1 mm.
        Assert.Contains("G0 X0 Y0\nG1 Z-1.6 F100\nG1 X60 Y0 F300", gcode.ReplaceLineEndings("\n"));
    }

    [Fact]
    public void Trace_to_a_pin_not_on_the_board_is_left_out()
    {
        // U7 is not on the board, so the trace has no end pin and every export drops it: no id, no
        // D02 move, no plunge.
        Trace[] dangling = [Trace.Create("T9", "R1.2", "U7.1")];

        Assert.DoesNotContain("T9", Svg.ExportToSvg(60, 30, Parts, dangling, Footprints, Bezier));
        Assert.DoesNotContain("D02*", Gerber.Export(60, 30, Parts, dangling, Footprints, Bezier).CopperGerber);
        Assert.DoesNotContain("G1 Z", Grbl.ExportToGrbl(60, 30, Parts, dangling, Footprints, Bezier));
    }
}
