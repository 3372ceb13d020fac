/// <summary>
/// Menu element for UIInput: ButtonPress acts; Select reports whether it took selection.
/// </summary>
public interface ButtonPressable
{
    void ButtonPress();

    bool Select(bool b);
}
