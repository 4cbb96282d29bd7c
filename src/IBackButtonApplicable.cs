/// <summary>
/// A back-button handler: BeforeBackButtonEffect runs on the press, ApplyBackButtonEffect when
/// BackButtonComponent proceeds.
/// </summary>
public interface IBackButtonApplicable
{
    void BeforeBackButtonEffect();

    void ApplyBackButtonEffect();
}
