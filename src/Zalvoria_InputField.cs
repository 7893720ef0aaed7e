namespace TMPro
{
    /// <summary>
    /// The game's input field.
    /// </summary>
    public class Zalvoria_InputField : TMP_InputField { }
}
