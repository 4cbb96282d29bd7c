/*
 * Runs a board game scene. It builds a grid of clickable surface objects, redraws them from a
 * shared GameState, and turns taps or a remote "putRandom" request into a move for the subclass's
 * PutDownStone. Subclasses must call SetGameState before any receiver, tap or redraw runs, because
 * all of these read _gameState directly. InitializeGameBoard must run before ChangeGameBoard or
 * ClearGameBoard, which look up surfaces by the "Surface" plus index names it assigns. Back
 * presses go through BackButtonComponent: Start pushes this manager, BackButtonPressed offers a
 * resign popup, and ApplyBackButtonEffect lets the subclass clean up before the active scene is
 * unloaded.
 */
using System;
using System.Collections;
using FlatBuffers;
using Reversi.Model;
using Reversi.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public abstract class GameSceneManager : MonoBehaviour, IGameSceneManager, IBackButtonApplicable
{
	protected GameState _gameState;

	protected Stone _myStone;
	protected bool _myTurn;
	protected GameType _gameType;
	/// <summary>
	/// Defaults to 8, and InitializeGameBoard overwrites it. GetPositionX and GetPositionY divide
	/// by it, so it must equal the size used to name the surfaces.
	/// </summary>
	protected int _boardSize = 8;

	public Canvas _canvas;

	public GameObject _surfacePrefab;
	public Text _player1Name;
	public Text _player2Name;
	public Image _player1Picture;
	public Image _player2Picutre;
	public Text _player1ScoreText;
	public Text _player2ScoreText;
	public Text _player1Type;
	public Text _player2Type;
	public Text _turnText;
	public Button _backButton;
	public GameResultPopup gameResultPopup;

	#region GameSceneInterface

	private void Awake()
	{
		//게임동안 화면을 끄지 않도록 설정합니다.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// 현재까지의 게임 상황을 반환합니다.
		TasSDK.RegisterReceiver("gameState", TasMessageReceiver_GameState);
		
		// 랜덤한 곳에 돌을 놓도록 합니다.
		TasSDK.RegisterReceiver("putRandom", TasMessageReceiver_PutRandom);

		// if game is quickMatch, display finding match popup and wait for match
		if (NetworkComponent.Instance.IsFindingMatch)
		{
			// The popup is parented under the canvas without keeping its world position. It is
			// then made the unique back-button target, so back presses reach it before the resign
			// popup (see BackButtonPressed).
			var matchFindingPopup = (GameObject)Instantiate(Resources.Load("MatchFindingPopup"), _canvas.transform, false);
			BackButtonComponent.Instance.SetUniqueBackButtonApplicable(matchFindingPopup.GetComponent<IBackButtonApplicable>());
		}
	}

	private TasResult TasMessageReceiver_PutRandom(string parameters)
	{
		// 현재 사용자의 턴이고, 놓을 수 있는 곳이 있다면 
		if (_myTurn && _gameState.ValidMoves.Count > 0)
		{
			// Takes the first entry of ValidMoves: Item1 becomes X, the row, and Item2 becomes Y,
			// the column. It goes straight to PutDownStone, so PutDown's VALID_SIGN check and
			// sound are skipped.
			var firstMove = _gameState.ValidMoves[0];
			Point move = new Point
				{X = firstMove.Item1, Y = firstMove.Item2};
			PutDownStone(move);
			return TasResult.SUCCESS;
		}

		return TasResult.FAIL;

	}

	private TasResult TasMessageReceiver_GameState(string parameters)
	{
		// Returns the black and white values from the state, this player's stone, and the turn
		// flag as "true" or "false". Every value is sent as a string.
		TasResult result = TasResultBuilder.Builder()
			.Put("black", _gameState.BlackStones.ToString())
			.Put("white", _gameState.WhiteStones.ToString())
			.Put("myStone", _myStone.ToString())
			.Put("myTurn", _myTurn ? "true" : "false")
			.Build();

		return result;
	}

	protected void Start()
	{
		Debug.Log("[Debug] GameSceneManager Start");
		
		// Back Button 관련
		BackButtonComponent.Instance.Push(this);

		// Both popup choices are routed to the subclass's abstract handlers.
		gameResultPopup.OnGoBackToLobbySelected += GameResultPopupGoBackToLobbySelected;
		gameResultPopup.OnRestartSelected += GameResultPopupRestartSelected;
	}

	// 게임이 종료될 때 호출됨
	private void OnDestroy()
	{
		// 찾기 팝업이 남아있다면 처리
		var popup = _canvas.GetComponentInChildren<FindingMatchPopup>();
		if (popup != null)
			popup.DestroyWithoutDisconnect();
	}


	internal abstract void GameResultPopupRestartSelected();

	internal abstract void GameResultPopupGoBackToLobbySelected();

	#endregion

	protected void SetGameState(GameState gameState)
	{
		_gameState = gameState;
	}

	//게임판을 초기화 합니다. 
	protected void InitializeGameBoard(int boardSize)
	{
		_boardSize = boardSize;

		GameObject canvas = GameObject.Find("Canvas");
		RectTransform rt = canvas.GetComponent<RectTransform>();
		float width = rt.rect.width;

		// The board object is looked up by the exact name "Board".
		GameObject board = GameObject.Find("Board");
		// 이미 그려진 board가 있는지
		if (board.transform.childCount > 0)
		{
			// A board that already has children is kept as it is. Only _boardSize changes, and no
			// surfaces are created or recolored.
			return;
		}

		GridLayoutGroup grid = board.GetComponent<GridLayoutGroup>();
		grid.constraintCount = _boardSize;

		for (int i = 0; i < _boardSize; i++)
			for (int j = 0; j < _boardSize; j++)
			{
				// The index is row-major. On an 8x8 board, i=2 and j=3 give 19, and
				// GetPositionX(19)=2 and GetPositionY(19)=3 turn it back into coordinates.
				int num = i * _boardSize + j;
				GameObject surface = Instantiate(_surfacePrefab, board.transform);
				surface.name = "Surface" + num;
				surface.transform.localScale = Vector3.one * 1.0F;

				Image[] images = surface.GetComponentsInChildren<Image>(true);
				foreach (var img in images)
				{
					if (img.name.Contains("Black") || img.name.Contains("White"))
					{
						// Stone images scale by 8/_boardSize: an 8-wide board keeps scale 1, and a
						// 10-wide board gets 0.8.
						img.transform.localScale = Vector2.one * 8 / _boardSize;
					}
				}

				// The lambda captures this iteration's own surface variable, so each button passes
				// its own transform to PutDown.
				surface.GetComponent<Button>().onClick.AddListener(delegate () { PutDown(surface.transform); });

				// Cells where row plus column is even get SurfaceColor1 and the others get
				// SurfaceColor2, which makes a checkerboard.
				if ((i + j) % 2 == 0)
				{
					surface.GetComponent<Image>().color = PlayerRepository.Instance.SurfaceColor1;
				}
				else
				{
					surface.GetComponent<Image>().color = PlayerRepository.Instance.SurfaceColor2;
				}
			}
	}

	//돌이 놓아진 board를 그립니다. 
	protected IEnumerator ChangeGameBoard()
	{
		// draw each piece, valid position
		for (int i = 0; i < _gameState.Board.GetLength(0); i++)
			for (int j = 0; j < _gameState.Board.GetLength(1); j++)
			{
				// The loop bounds come from the Board array, but the names use BoardSize, so the
				// two must agree with the grid built by InitializeGameBoard.
				int num = i * _gameState.BoardSize + j;
				Transform surface = GameObject.Find("Surface" + num).transform;

				if (_gameState.Board[i, j].Equals(Stone.BLACK))
				{
					surface.GetComponent<Surface>().ShowPiece(PieceType.Black);
				}
				else if (_gameState.Board[i, j].Equals(Stone.WHITE))
				{
					surface.GetComponent<Surface>().ShowPiece(PieceType.White);
				}
				else if (_gameState.Board[i, j].Equals(Stone.VALID_SIGN))
				{
					// Valid-move hints appear only on this player's turn, drawn in the color of
					// CurrentStone. Otherwise the cell is shown empty.
					if (_myTurn)
					{
						if (_gameState.CurrentStone.Equals(Stone.BLACK))
							surface.GetComponent<Surface>().ShowPiece(PieceType.ValidSignBlack);
						else
						{
							surface.GetComponent<Surface>().ShowPiece(PieceType.ValidSingWhite);
						}
					}
					else
					{
						surface.GetComponent<Surface>().ShowPiece(PieceType.None);
					}
				}
				else
				{
					surface.GetComponent<Surface>().ShowPiece(PieceType.None);
				}
			}


		// The redraw is synchronous. The single yield only lets a caller using StartCoroutine
		// resume after the frame has rendered.
		yield return new WaitForEndOfFrame();
	}

	//board를 초기 상태로 변경합니다. 
	protected void ClearGameBoard()
	{
		for (int i = 0; i < _gameState.Board.GetLength(0); i++)
			for (int j = 0; j < _gameState.Board.GetLength(1); j++)
			{
				int num = i * _gameState.BoardSize + j;
				Transform surface = GameObject.Find("Surface" + num).transform;

				surface.GetComponent<Surface>().ShowPiece(PieceType.None);
			}

		// Both names go back to the Normal font style.
		_player1Name.fontStyle = FontStyle.Normal;
		_player2Name.fontStyle = FontStyle.Normal;
	}

	//게임의 종료를 선언합니다. 
	public void CloseGameScene()
	{
		BackButtonComponent.Instance.ProccedBackButtonEffect();
	}

	//해당 board를 클릭하는 경우 동작할 메서드. 
	//Parameter : 클릭된 board객체 
	public void PutDown(Transform surface)
	{
		Debug.Log("[Debug] PutDownStone:" + surface);

		if (!_myTurn)
		{
			Debug.LogWarning("It's not your turn.");
			return;
		}

		string touchstring = surface.name;
		// Turns the surface name back into its index, for example "Surface19" into 19.
		int surfaceValue = Int32.Parse(touchstring.Replace("Surface", string.Empty));

		Point move = GetTouchPoint(surfaceValue);
		PutDown(move);
	}

	//해당 board를 선택을 타겟으로 돌을 놓습니다. 
	//(보드의 선택 자리와 상관없이 PutDown 함수 호출하여 돌릴 놓도록 하는 경우 사용) 
	public void PutDown(Point move)
	{
		// The Board is indexed as [X, Y], and only cells marked VALID_SIGN are accepted. The
		// put-down sound plays before the move is handed to PutDownStone.
		if (_gameState.Board[move.X, move.Y] != Stone.VALID_SIGN)
		{
			Debug.LogWarning("You can't put here! (" + move.X + "," + move.Y + ")");
			return;
		}
		else
		{
			SoundManager.Instance.Play(SoundManager.SoundType.PUTDOWN);
		}

		PutDownStone(move);
	}

	//하나의 숫자로 지정되어 있던 board의 위치를 x,y 좌표계로 반환합니다. 
	private Point GetTouchPoint(int surfaceValue)
	{
		return new Point() { X = GetPositionX(surfaceValue), Y = GetPositionY(surfaceValue) };
	}

	//surfaceValue로 표기되어 있던 대표값을 y 좌표로 반환합니다. 
	private int GetPositionY(int surfaceValue)
	{
		// The column is the remainder by board width, for example 19 % 8 = 3.
		return surfaceValue % _boardSize;
	}

	//surfaceValue로 표기되어 있던 대표값을 x 좌표로 반환합니다. 
	private int GetPositionX(int surfaceValue)
	{
		// The row comes from integer division, for example 19 / 8 = 2.
		return surfaceValue / _boardSize;
	}

	//게임시 화면에 표시할 정보를 세팅합니다. 
	protected void SetPlayerInfo(string leftName, string leftCountry, string rightName, string rightCountry,
		bool leftIsMe)
	{
		Debug.Log("SetPlayerInfo - LEFT:" + leftName + "," + leftCountry + " RIGHT:" + rightName + "," + rightCountry);

		_player1Name.text = leftName;
		_player2Name.text = rightName;
		
		// A flag is loaded only for a two-letter code, lowercased first. When there is none, the
		// left picture is tinted black, while the right picture keeps its previous sprite and
		// color.
		if (leftCountry != null && leftCountry.Length == 2)
		{
			_player1Picture.sprite = ResourceManager.GetFlag(leftCountry.ToLower());
			_player1Picture.color = Color.white;
		}
		else
			_player1Picture.color = Color.black;

		if (rightCountry != null && rightCountry.Length == 2)
			_player2Picutre.sprite = ResourceManager.GetFlag(rightCountry.ToLower());


		if (leftIsMe)
		{
			_player1Type.text = LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.YOU);
			_player2Type.text = LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.OPPONENT);
		}
		else
		{
			_player2Type.text = LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.YOU);
			_player1Type.text = LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.OPPONENT);
		}

		_player1Picture.preserveAspect = true;
		_player2Picutre.preserveAspect = true;
	}

	#region Interface Implementation
	public void BeforeBackButtonEffect()
	{
		Debug.Log("[Debug] BeforeBackButtonEffect triggered!");
		// Reuses the same logic as a direct back press: a unique popup or the resign confirmation.
		BackButtonPressed();
	}

	public void ApplyBackButtonEffect()
	{
		Debug.Log("Closing game scene");
		// The subclass does its cleanup before the active scene starts unloading asynchronously.
		BeforeCloseGameScene();
		
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.UnloadSceneAsync(scene);
	}

	public void BackButtonPressed()
	{
		// Unique Popup이 존재 할 경우 이는 BackButton UI가 아닌 Popup에 우선권이 있음을 의미한다.
		// Layer 상의 가장 최 상위에 존재하는 Unique Popup이 원하는 Callback을 호출한다.
		if (BackButtonComponent.Instance.HasUniqueBackButton())
		{
			BackButtonComponent.Instance.ProccedBackButtonEffect();
			return;
		}

		// Confirming resignation runs the same ProccedBackButtonEffect path as CloseGameScene, and
		// declining only logs.
		PopupPanel.OpenPopup(_canvas, 
			LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.RESIGN),
			LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.POPUP_RESIGN), 
			LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.YES), 
			LocalizationManager.Instance.GetLocalizedValue(LocalizationKey.NO),
			() =>
			{
				BackButtonComponent.Instance.ProccedBackButtonEffect();
			},
			() =>
			{
				Debug.Log("[Debug] Keep play");
			});
	}

	protected abstract void BeforeCloseGameScene();

	/// <summary>
	/// Receives moves from PutDown, after the VALID_SIGN check, and from the putRandom receiver.
	/// </summary>
	protected abstract void PutDownStone(Point move);
	#endregion
}
