/*
 * Shows the end-of-game scores and a localized result message, and forwards the player's choice to
 * whatever code set the two Action fields. Show pushes the popup on the back-button stack and Hide
 * pops it, so each Show needs a matching Hide. A back press acts like choosing to go back to the
 * lobby.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameResultPopup : MonoBehaviour, IBackButtonApplicable
{
    /// <summary>
    /// Player 1 shows the black score and player 2 the white score, as filled in by Show.
    /// </summary>
    public Text _player1ResultScoreText;
    public Text _player2ResultScoreText;

    public Text _resultMessage;

    /// <summary>
    /// Left null, the matching choice does nothing, because Restart and GoBackToLobby check for
    /// null before invoking.
    /// </summary>
    public Action OnRestartSelected;
    public Action OnGoBackToLobbySelected;

    public void ApplyBackButtonEffect()
    {
        GoBackToLobby();
    }

    public void BeforeBackButtonEffect()
    {
        Singleton<BackButtonComponent>.Instance.ProccedBackButtonEffect();
    }

    public void Show(GameOverState gameOverState, int blackScore, int whiteScore)
    {
        // Pushed before the texts are filled, so the popup takes back-button presses from the
        // moment it is shown.
        Singleton<BackButtonComponent>.Instance.Push(this);

        _player1ResultScoreText.text = blackScore.ToString();
        _player2ResultScoreText.text = whiteScore.ToString();

        if (gameOverState == GameOverState.WIN)
        {
            _resultMessage.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.GAME_WIN);
        } 
        else if (gameOverState == GameOverState.LOSE) 
        {
            _resultMessage.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.GAME_LOSE);
        }
        else 
        {
            // Any state other than WIN or LOSE shows the draw text.
            _resultMessage.text = Singleton<LocalizationManager>.Instance.GetLocalizedValue(LocalizationKey.GAME_DRAW);
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        Singleton<BackButtonComponent>.Instance.Pop();
        gameObject.SetActive(false);
    }

    public void Restart()
    {
        if (OnRestartSelected != null)
        {
            OnRestartSelected();
        }
    }

    public void GoBackToLobby()
    {
        if (OnGoBackToLobbySelected != null)
        {
            OnGoBackToLobbySelected();
        }
    }
}
