/*
 * Pairs a key combination string with its description in an immutable, value-compared record.
 */
namespace ZenteVia.MAUI.ViewModels;

public record KeyboardShortcut(string Keys, string Description);
