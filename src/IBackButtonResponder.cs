/// <summary>
/// A screen that closes or steps back when the back button is pressed while it is on top.
/// </summary>
public interface IBackButtonResponder
{
    void OnBack();
}
