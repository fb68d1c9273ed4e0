/*
 * Holds a check's name and description as an immutable record with value-based equality.
 */
namespace ZenteVia.MAUI.ViewModels;

public record DrcCheckItem(string Name, string Description);
