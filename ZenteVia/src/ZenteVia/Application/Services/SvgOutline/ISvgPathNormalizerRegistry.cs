/*
 * Contract mapping SVG path command characters to registered command normalizers.
 */
namespace ZenteVia.Application.Services.SvgOutline;

public interface ISvgPathNormalizerRegistry
{
    void Register(ISvgPathCommandNormalizer normalizer);
    ISvgPathCommandNormalizer GetNormalizer(char cmd);
}
