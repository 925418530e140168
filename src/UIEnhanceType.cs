/// <summary>
/// Which kind of control a UIEnhancedElement enhances.
/// </summary>
public enum UIEnhanceType
{
    Button,
    Toggle,
    Slider,
    Panel
}
