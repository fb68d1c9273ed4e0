/*
 * Tracks which InputView inside registered containers has focus, and steps numeric text up or down
 * on request. RegisterContainer walks a container's tree, and any descendants added later, hooking
 * focus events that set or clear one shared weakly held current input. StepNumericValue reads that
 * input, checks that it is a numeric Entry, picks a step size and rewrites the text through
 * NumericPropertyStepper. Reset clears the tracked input.
 */
using ZenteVia.Application.Services;

namespace ZenteVia.MAUI.Services.Platform;

public static class PropertyInputFocusTracker
{
    /// <summary>
    /// Held weakly so a focused view that leaves the tree can still be collected; the getter then
    /// yields null.
    /// </summary>
    private static readonly WeakReference<InputView?> _weakFocusedInput = new(null);

    public static readonly BindableProperty IsNumericProperty =
        BindableProperty.CreateAttached(
            AppResources.LookupTable.jj(),
            typeof(bool),
            typeof(PropertyInputFocusTracker),
            false,
            propertyChanged: null);

    public static readonly BindableProperty StepProperty =
        BindableProperty.CreateAttached(
            AppResources.LookupTable.jK(),
            typeof(double),
            typeof(PropertyInputFocusTracker),
            1.0,
            propertyChanged: null);

    public static bool GetIsNumeric(BindableObject view) =>
        (bool)view.GetValue(IsNumericProperty);

    public static void SetIsNumeric(BindableObject view, bool value) =>
        view.SetValue(IsNumericProperty, value);

    public static double GetStep(BindableObject view) =>
        (double)view.GetValue(StepProperty);

    public static void SetStep(BindableObject view, double value) =>
        view.SetValue(StepProperty, value);

    public static InputView? CurrentFocusedInput
    {
        get => _weakFocusedInput.TryGetTarget(out var target) ? target : null;
        set => _weakFocusedInput.SetTarget(value);
    }

    public static bool IsAnyInputFocused => CurrentFocusedInput is not null;

    public static bool IsNumericInputFocused =>
        CurrentFocusedInput is Entry entry && IsNumericEntry(entry);

    /// <summary>
    /// Three checks run in order: the attached flag, a numeric keyboard, then the text. For
    /// example, "12.5" counts as numeric, but "1e5" does not, because it parses as a float but
    /// contains the letter 'e'.
    /// </summary>
    public static bool IsNumericEntry(Entry entry)
    {
        if (GetIsNumeric(entry))
            return true;

        if (entry.Keyboard == Keyboard.Numeric)
            return true;

        var text = entry.Text?.Trim();
        if (!string.IsNullOrEmpty(text)
            && double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)
            && !HasLetters(text))
        {
            return true;
        }

        return false;
    }

    private static bool HasLetters(string text)
    {
        foreach (var ch in text)
        {
            if (char.IsLetter(ch))
                return true;
        }

        return false;
    }

    public static void RegisterContainer(VisualElement? container)
    {
        if (container is null)
            return;

        AttachRecursively(container);

        // A descendant added later gets its subtree hooked too, so inputs that appear after
        // registration are still tracked.
        container.DescendantAdded += (_, e) =>
        {
            if (e.Element is VisualElement ve)
                AttachRecursively(ve);
        };
    }

    private static void AttachRecursively(VisualElement view)
    {
        if (view is InputView input)
        {
            // Removing before adding keeps each input at one subscription even when a subtree is
            // visited again.
            input.Focused -= OnInputFocused;
            input.Focused += OnInputFocused;
            input.Unfocused -= OnInputUnfocused;
            input.Unfocused += OnInputUnfocused;
        }

        if (view is IElementController controller)
        {
            foreach (var child in controller.LogicalChildren)
            {
                if (child is VisualElement childView)
                    AttachRecursively(childView);
            }
        }
    }

    private static void OnInputFocused(object? sender, FocusEventArgs e)
    {
        if (sender is InputView input)
            CurrentFocusedInput = input;
    }

    private static void OnInputUnfocused(object? sender, FocusEventArgs e)
    {
        // The input is cleared only when the blurred input is the tracked one, so a late Unfocused
        // from the old input cannot erase a newer focus.
        if (sender is InputView input && CurrentFocusedInput == input)
            CurrentFocusedInput = null;
    }

    public static bool StepNumericValue(bool increase)
    {
        // Returns false without changing anything when no numeric Entry is focused.
        if (CurrentFocusedInput is not Entry entry || !IsNumericEntry(entry))
            return false;

        var step = GetConfiguredStep(entry);
        var newText = NumericPropertyStepper.StepString(entry.Text, step, increase, AppResources.LookupTable.fP());
        entry.Text = newText;
        if (entry.Text != null)
        {
            // The text is replaced wholesale, so the caret is moved to the end.
            entry.CursorPosition = entry.Text.Length;
        }
        return true;
    }

    public static double GetConfiguredStep(Entry entry)
    {
        var step = GetStep(entry);
        // IsSet keeps the default 1.0 from counting as explicit, and a non-positive step falls
        // through. With no Step set, "3.0" gives 0.5 and "3" on a default keyboard gives 1.0.
        if (entry.IsSet(StepProperty) && step > 0)
            return step;

        var text = entry.Text?.Trim();
        if (!string.IsNullOrEmpty(text) && text.Contains('.'))
            return 0.5;

        if (entry.Keyboard == Keyboard.Numeric)
            return 0.5;

        return 1.0;
    }

    public static void Reset()
    {
        _weakFocusedInput.SetTarget(null);
    }
}
