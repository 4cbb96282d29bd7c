// Rules of the back button's handler order and the popup's buttons and keys.
using System.Collections.Generic;
using Reversi.UI;
using UnityEngine;
using Xunit;

public class RuleTests : GameTest
{
    private readonly List<string> calls = new List<string>();

    private sealed class Handler : IBackButtonApplicable
    {
        private readonly string name;
        private readonly List<string> calls;

        public Handler(string name, List<string> calls)
        {
            this.name = name;
            this.calls = calls;
        }

        public void BeforeBackButtonEffect()
        {
            calls.Add(name + " before");
        }

        public void ApplyBackButtonEffect()
        {
            calls.Add(name + " apply");
        }
    }

    private BackButtonComponent BackButtonWithRoot()
    {
        BackButtonComponent back = Singleton<BackButtonComponent>.Instance;
        back.RootBackButtonComponent = new Handler("root", calls);
        return back;
    }

    /// <summary>
    /// One press as the game runs it: the handler's before step, then proceeding.
    /// </summary>
    private void Press(BackButtonComponent back)
    {
        back.TriggerBackButtonPressed();
        back.ProccedBackButtonEffect();
    }

    [Fact]
    public void BackGoesToTheStackTopThenDownToTheRoot()
    {
        BackButtonComponent back = BackButtonWithRoot();
        back.Push(new Handler("game", calls));
        back.Push(new Handler("menu", calls));

        Press(back);
        Press(back);
        Press(back);
        Press(back);

        Assert.Equal(new[] { "menu before", "menu apply", "game before", "game apply", "root before", "root apply", "root before", "root apply" }, calls);
    }

    [Fact]
    public void AUniqueHandlerTakesOneEffectBeforeTheStackAndIsThenCleared()
    {
        BackButtonComponent back = BackButtonWithRoot();
        back.Push(new Handler("game", calls));
        back.SetUniqueBackButtonApplicable(new Handler("search", calls));
        // A second unique handler does not replace the first.
        back.SetUniqueBackButtonApplicable(new Handler("other", calls));

        back.ProccedBackButtonEffect();
        Assert.False(back.HasUniqueBackButton());
        back.ProccedBackButtonEffect();
        back.ProccedBackButtonEffect();

        Assert.Equal(new[] { "search apply", "game apply", "root apply" }, calls);
    }

    private static Canvas MakeCanvas()
    {
        GameObject go = new GameObject("Canvas");
        go.AddComponent<RectTransform>();
        return go.AddComponent<Canvas>();
    }

    [Fact]
    public void PopupButtonsRunTheirOwnCallbackAndClose()
    {
        Canvas canvas = MakeCanvas();
        BackButtonComponent back = BackButtonWithRoot();

        PopupPanel first = PopupPanel.OpenPopup(canvas, "Title", "Message", "Sure", "Never", () => calls.Add("yes"), () => calls.Add("no"));
        Frames(1);
        Assert.Equal("Title", first.titleText.text);
        Assert.Equal("Message", first.messageText.text);
        Assert.Equal("Sure", first.okayButtonLabel.text);
        Assert.Equal("Never", first.cancelButtonLabel.text);
        Assert.True(Shown("No"));
        // The open popup holds back the back button.
        back.TriggerBackButtonPressed();
        Assert.Empty(calls);

        Click("Yes");
        Assert.Equal(new[] { "yes" }, calls);
        Assert.False(first.gameObject.activeSelf);
        back.TriggerBackButtonPressed();
        Assert.Equal(new[] { "yes", "root before" }, calls);

        // A closed popup does not block the next one.
        calls.Clear();
        PopupPanel second = PopupPanel.OpenPopup(canvas, "Title", "Message", "Sure", "Never", () => calls.Add("yes"), () => calls.Add("no"));
        Frames(1);
        Assert.True(second != null && second.gameObject.activeSelf);
        Click("No");
        Assert.Equal(new[] { "no" }, calls);
        Assert.False(second.gameObject.activeSelf);
    }

    [Fact]
    public void TheOneButtonPopupHidesNoAndEscapeClosesWithoutACallback()
    {
        Canvas canvas = MakeCanvas();
        PopupPanel popup = PopupPanel.OpenPopup(canvas, "Title", "Message", "Fine", () => calls.Add("ok"));
        Frames(1);
        Assert.True(Shown("Yes"));
        Assert.False(Shown("No"));

        UnityHost.PressKey(KeyCode.Escape);
        Frames(1);

        Assert.True(popup == null);
        Assert.Empty(calls);
    }

    [Fact]
    public void ASecondPopupWhileOneShowsRemovesItself()
    {
        Canvas canvas = MakeCanvas();
        PopupPanel first = PopupPanel.OpenPopup(canvas, "First", "Message", "Fine", () => calls.Add("first"));
        PopupPanel second = PopupPanel.OpenPopup(canvas, "Second", "Message", "Fine", () => calls.Add("second"));
        Frames(1);

        Assert.True(second == null);
        Assert.True(first != null && first.gameObject.activeSelf);
        Assert.Single(Object.FindObjectsOfType<PopupPanel>());
        Click("Yes");
        Assert.Equal(new[] { "first" }, calls);
    }
}
