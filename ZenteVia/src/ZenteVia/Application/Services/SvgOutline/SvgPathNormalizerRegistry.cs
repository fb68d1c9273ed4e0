/*
 * Maps SVG path command letters to normalizers and returns DefaultPathNormalizer for any unmapped
 * letter. The constructor passes the supplied list, possibly null, to ResolveOrDiscover with this
 * assembly and registers each result; a lazily created shared instance is also exposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ZenteVia.Application.Services.SvgOutline.Normalizers;
using ZenteVia.Domain.Common;

namespace ZenteVia.Application.Services.SvgOutline;

public sealed class SvgPathNormalizerRegistry : ISvgPathNormalizerRegistry
{
    public static SvgPathNormalizerRegistry Instance => _instance.Value;
    public SvgPathNormalizerRegistry(IEnumerable<ISvgPathCommandNormalizer>? normalizers = null)
    {
        foreach (var n in normalizers.ResolveOrDiscover(typeof(SvgPathNormalizerRegistry).Assembly))
            Register(n);
    }

    public void Register(ISvgPathCommandNormalizer normalizer)
    {
        ArgumentNullException.ThrowIfNull(normalizer);
        // A later normalizer that claims a letter already mapped overwrites the earlier mapping,
        // so registration order decides the winner.
        foreach (char c in normalizer.SupportedCommands)
            _normalizers[c] = normalizer;
    }

    /// <summary>
    /// Keys are case-sensitive chars, so 'c' does not match a normalizer registered for 'C' and
    /// gets the default.
    /// </summary>
    public ISvgPathCommandNormalizer GetNormalizer(char cmd) =>
        _normalizers.TryGetValue(cmd, out var n) ? n : _defaultNormalizer;

    private readonly ConcurrentDictionary<char, ISvgPathCommandNormalizer> _normalizers = new();
    private readonly ISvgPathCommandNormalizer _defaultNormalizer = new DefaultPathNormalizer();

    private static readonly Lazy<SvgPathNormalizerRegistry> _instance =
        new(() => new SvgPathNormalizerRegistry());
}
