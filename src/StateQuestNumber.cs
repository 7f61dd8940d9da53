/*
 * Runs the number-combining puzzle of a quest battle: the player taps a floating number, drags
 * toward one of four operator icons on a pop-up panel, then taps a second number to combine the
 * two. Update routes mouse input: a press with the panel hidden goes to checkRaycast, dragging
 * with the panel shown updates the operator highlight, and release commits the operator through
 * setOperator. When a different second number is tapped, generateNewNumber computes the result and
 * queues an attack for the character tied to that operator, and checkAnswer scores it against ten,
 * either dealing the result back as a new number or calling correctAnswer. Shared state is
 * FirstNumber, StockNumber, the four slot references used for spacing, and the times counter held
 * by StateQuest. Tutorial mode narrows which operators and numbers are accepted at each tutorial
 * step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garveto;

public class StateQuestNumber : SingletonMonoBehaviour<StateQuestNumber>
{
	[SerializeField] AudioSource audioSourceNumber;
	/// <summary>
	/// Radius, in the same ratio-scaled units as lastTouchPosition, within which a touch counts as
	/// on an operator icon; setGrayOut and setOperator share it so the highlight matches what is
	/// chosen on release.
	/// </summary>
	float swipeDistance = 65.0f;
	/// <summary>
	/// Pop-up operator panel; shown at the touch point by checkRaycast and hidden on release,
	/// outside the player's turn and after a combination.
	/// </summary>
	[SerializeField] GameObject OperationPanel;
	[SerializeField] GameObject operatorAddition;
	[SerializeField] GameObject operatorSubtraction;
	[SerializeField] GameObject operatorMultiplication;
	[SerializeField] GameObject operatorDivision;
	[SerializeField] UISprite operatorAdditionSprite;
	[SerializeField] UISprite operatorSubtractionSprite;
	[SerializeField] UISprite operatorMultiplicationSprite;
	[SerializeField] UISprite operatorDivisionSprite;
	/// <summary>
	/// One animation per operator, played by PlayTenAnimation for ComboPosition 1 to 4.
	/// </summary>
	[SerializeField] Animation tenAnimationAddition;
	[SerializeField] Animation tenAnimationSubtraction;
	[SerializeField] Animation tenAnimationMultiplication;
	[SerializeField] Animation tenAnimationDivision;
	/// <summary>
	/// Particles of the most recent combination, removed by setNumberParticles after their delays.
	/// </summary>
	GameObject numberParticle1;
	GameObject numberParticle2;
	/// <summary>
	/// Up to four tracked number objects; SetNewNumber fills the first empty slot and checks new
	/// spawn points against them. A destroyed object compares equal to null in Unity, so a slot
	/// frees itself once its object's destruction completes.
	/// </summary>
	GameObject numberObject1;
	GameObject numberObject2;
	GameObject numberObject3;
	GameObject numberObject4;
	/// <summary>
	/// Number object tapped most recently; setOperator reads it on release.
	/// </summary>
	public GameObject StockNumber;
	/// <summary>
	/// Number that already carries an operator and waits for a second, different number; null when
	/// nothing is selected.
	/// </summary>
	public Number FirstNumber;
	/// <summary>
	/// Touch point in world space divided by the UI root ratio, so it can be compared with operator
	/// icon positions scaled the same way.
	/// </summary>
	Vector3 lastTouchPosition;

	void Start()
	{
		// The panel stays hidden until a number is tapped.
		OperationPanel.SetActive(false);
	}

	void Update()
	{
		// Outside the tutorial, input only counts during the player's turn and the panel is forced
		// hidden otherwise; in the tutorial the turn check is skipped.
		if (!(SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial()) && SingletonMonoBehaviour<StateQuest>.Instance.questSubState != StateQuest.QuestSubState.MyTurn)
		{
			OperationPanel.SetActive(false);
		}
		else
		{
			// An open dialog, such as the uneven-division message, blocks all input until its
			// callback clears Dialog.
			if (SingletonMonoBehaviour<StateQuest>.Instance.Dialog != null)
			{
				return;
			}
			else
			{
				// A hidden panel means no drag is in progress, so a new press starts one.
				if (OperationPanel.activeSelf == false)
				{
					if (Input.GetMouseButtonDown(0))
					{
						// Recorded before checkRaycast because it places the panel at this point.
						lastTouchPosition = new Vector3(Camera.main.ScreenToWorldPoint(Input.mousePosition).x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(),
										Camera.main.ScreenToWorldPoint(Input.mousePosition).y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
						checkRaycast();
					}
				}
				else
				{
					// While the button is held, the highlight follows the finger.
					if (Input.GetMouseButton(0))
					{
						lastTouchPosition = new Vector3(Camera.main.ScreenToWorldPoint(Input.mousePosition).x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(),
										Camera.main.ScreenToWorldPoint(Input.mousePosition).y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
						setGrayOut();
					}
					else
					{
						// Reached on the release frame, since GetMouseButton is false then; this
						// runs before the GetMouseButtonUp block below hides the panel.
						if (StockNumber != null)
						{
							// The operator is set only when no number is selected yet or the same
							// first number was dragged again, which lets the player change that
							// number's operator.
							if (FirstNumber == null || (FirstNumber != null && FirstNumber == StockNumber.GetComponent<Number>()))
							{
								setOperator();
								StockNumber = null;
							}

							// Returns the camera from the zoom applied in checkRaycast.
							SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();
						}
					}
				}

				// Release ends the gesture whatever the branch above did; in the tutorial the
				// camera is left where it is.
				if (Input.GetMouseButtonUp(0))
				{
					if (!(SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial()))
					{
						SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();
					}

					OperationPanel.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Clears selection and slot references without destroying any objects; DeleteNumbers is what
	/// removes the objects.
	/// </summary>
	public void InitializeAnswer()
	{
		OperationPanel.SetActive(false);
		numberObject1 = null;
		numberObject2 = null;
		numberObject3 = null;
		numberObject4 = null;
		StockNumber = null;
		FirstNumber = null;
	}

	// 数値をタッチしたか判定（タッチした数値をStockNumberに代入）
	void checkRaycast()
	{
		// Press handler: selects the tapped number, zooms toward it and opens the operator panel,
		// and when FirstNumber already has an operator and a different number is tapped, combines
		// the two at once.
		Ray ray = new Ray();
		RaycastHit hit = new RaycastHit();

		// Casts from the quest camera through the cursor; only the nearest collider is examined.
		ray = SingletonMonoBehaviour<GameController>.Instance.QuestCamera.ScreenPointToRay(Input.mousePosition);
		if (Physics.Raycast(ray.origin,
				ray.direction,
				out hit,
				Mathf.Infinity))
		{
			// 敵オブジェクトであるかを判定
			bool sw = SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsEnemyObject(hit.collider.gameObject);
			// An enemy hit ends the check here, so no number is selected.
			if (sw)
			{
				return;
			}

			if (hit.collider.gameObject.GetComponent<Number>() != null)
			{

				SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("set_number", audioClip =>
				 {
					 audioSourceNumber.clip = audioClip;
					 audioSourceNumber.Play();
				 });
				StockNumber = hit.collider.gameObject;
				// In the tutorial a tapped 10 is kept as StockNumber but neither zooms nor opens
				// the panel, so no drag or operator follows.
				if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial() && StockNumber.GetComponent<Number>().number == 10)
				{
					return;
				}

				// The camera target is the midpoint between the number and the camera's default
				// position on each axis; for a number at (100, 300, -50) and a default of (0, 500,
				// -400) it is (50, 400, -225).
				Vector3 cameraPosition = new Vector3(StockNumber.transform.localPosition.x + (SingletonMonoBehaviour<StateQuestCamera>.Instance.DefaultPosition.x - StockNumber.transform.localPosition.x) / 2, StockNumber.transform.localPosition.y + (SingletonMonoBehaviour<StateQuestCamera>.Instance.DefaultPosition.y - StockNumber.transform.localPosition.y) / 2, StockNumber.transform.localPosition.z + (SingletonMonoBehaviour<StateQuestCamera>.Instance.DefaultPosition.z - StockNumber.transform.localPosition.z) / 2);
				SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToPosition(cameraPosition);
				// The panel opens at the scaled touch point recorded in Update.
				OperationPanel.transform.localPosition = lastTouchPosition;
				OperationPanel.SetActive(true);

				// 計算できるかどうか判定（判定できる場合、計算、数値の生成）
				if (FirstNumber != null && StockNumber != null && FirstNumber != StockNumber.GetComponent<Number>())
				{
					// generateNewNumber must run before FirstNumber is cleared below, since it and
					// its particle coroutine read FirstNumber.
					int new_number = generateNewNumber(StockNumber.GetComponent<Number>());
					checkAnswer(new_number);

					FirstNumber = null;
					StockNumber = null;
					OperationPanel.SetActive(false);
					SingletonMonoBehaviour<StateQuestCamera>.Instance.MoveToDefaultPosition();
				}
			}
		}
	}

	/// <summary>
	/// Previews the operator setOperator would pick: the matched icon stays opaque and the other
	/// three drop to half alpha. Tests run in a fixed order and the first match wins; an icon
	/// matches when the touch is within swipeDistance of it or past it in its own direction: above
	/// addition, left of subtraction, below multiplication, right of division. With addition at (0,
	/// 80) and the touch at (10, 100) the distance is about 22, under 65, so addition lights even
	/// if the touch is also left of subtraction. With no match all four are opaque.
	/// </summary>
	void setGrayOut()
	{
		// Icon world positions are divided by the same ratio as lastTouchPosition so both sides of
		// each distance are in one scale.
		Vector3 addition_position = new Vector3(operatorAddition.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorAddition.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
		Vector3 subtraction_position = new Vector3(operatorSubtraction.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorSubtraction.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
		Vector3 multiplication_position = new Vector3(operatorMultiplication.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorMultiplication.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
		Vector3 division_position = new Vector3(operatorDivision.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorDivision.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);

		if (Vector3.Distance(lastTouchPosition, addition_position) < swipeDistance || addition_position.y < lastTouchPosition.y)
		{
			operatorAdditionSprite.color = new Color(operatorAdditionSprite.color.r, operatorAdditionSprite.color.g, operatorAdditionSprite.color.b, 1.0f);
			operatorSubtractionSprite.color = new Color(operatorSubtractionSprite.color.r, operatorSubtractionSprite.color.g, operatorSubtractionSprite.color.b, 0.5f);
			operatorMultiplicationSprite.color = new Color(operatorMultiplicationSprite.color.r, operatorMultiplicationSprite.color.g, operatorMultiplicationSprite.color.b, 0.5f);
			operatorDivisionSprite.color = new Color(operatorDivisionSprite.color.r, operatorDivisionSprite.color.g, operatorDivisionSprite.color.b, 0.5f);
		}
		else if (Vector3.Distance(lastTouchPosition, subtraction_position) < swipeDistance || lastTouchPosition.x < subtraction_position.x)
		{
			operatorAdditionSprite.color = new Color(operatorAdditionSprite.color.r, operatorAdditionSprite.color.g, operatorAdditionSprite.color.b, 0.5f);
			operatorSubtractionSprite.color = new Color(operatorSubtractionSprite.color.r, operatorSubtractionSprite.color.g, operatorSubtractionSprite.color.b, 1.0f);
			operatorMultiplicationSprite.color = new Color(operatorMultiplicationSprite.color.r, operatorMultiplicationSprite.color.g, operatorMultiplicationSprite.color.b, 0.5f);
			operatorDivisionSprite.color = new Color(operatorDivisionSprite.color.r, operatorDivisionSprite.color.g, operatorDivisionSprite.color.b, 0.5f);
		}
		else if (Vector3.Distance(lastTouchPosition, multiplication_position) < swipeDistance || lastTouchPosition.y < multiplication_position.y)
		{
			operatorAdditionSprite.color = new Color(operatorAdditionSprite.color.r, operatorAdditionSprite.color.g, operatorAdditionSprite.color.b, 0.5f);
			operatorSubtractionSprite.color = new Color(operatorSubtractionSprite.color.r, operatorSubtractionSprite.color.g, operatorSubtractionSprite.color.b, 0.5f);
			operatorMultiplicationSprite.color = new Color(operatorMultiplicationSprite.color.r, operatorMultiplicationSprite.color.g, operatorMultiplicationSprite.color.b, 1.0f);
			operatorDivisionSprite.color = new Color(operatorDivisionSprite.color.r, operatorDivisionSprite.color.g, operatorDivisionSprite.color.b, 0.5f);
		}
		else if (Vector3.Distance(lastTouchPosition, division_position) < swipeDistance || division_position.x < lastTouchPosition.x)
		{
			operatorAdditionSprite.color = new Color(operatorAdditionSprite.color.r, operatorAdditionSprite.color.g, operatorAdditionSprite.color.b, 0.5f);
			operatorSubtractionSprite.color = new Color(operatorSubtractionSprite.color.r, operatorSubtractionSprite.color.g, operatorSubtractionSprite.color.b, 0.5f);
			operatorMultiplicationSprite.color = new Color(operatorMultiplicationSprite.color.r, operatorMultiplicationSprite.color.g, operatorMultiplicationSprite.color.b, 0.5f);
			operatorDivisionSprite.color = new Color(operatorDivisionSprite.color.r, operatorDivisionSprite.color.g, operatorDivisionSprite.color.b, 1.0f);
		}
		else
		{
			operatorAdditionSprite.color = new Color(operatorAdditionSprite.color.r, operatorAdditionSprite.color.g, operatorAdditionSprite.color.b, 1.0f);
			operatorSubtractionSprite.color = new Color(operatorSubtractionSprite.color.r, operatorSubtractionSprite.color.g, operatorSubtractionSprite.color.b, 1.0f);
			operatorMultiplicationSprite.color = new Color(operatorMultiplicationSprite.color.r, operatorMultiplicationSprite.color.g, operatorMultiplicationSprite.color.b, 1.0f);
			operatorDivisionSprite.color = new Color(operatorDivisionSprite.color.r, operatorDivisionSprite.color.g, operatorDivisionSprite.color.b, 1.0f);
		}
	}

	// 演算子をセット
	void setOperator()
	{
		// Binds the held number first; branches that reject the drag clear it again or, in the
		// tutorial, keep it only if it already had an operator.
		FirstNumber = StockNumber.gameObject.GetComponent<Number>();
		Vector3 addition_position = new Vector3(operatorAddition.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorAddition.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
		Vector3 subtraction_position = new Vector3(operatorSubtraction.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorSubtraction.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
		Vector3 multiplication_position = new Vector3(operatorMultiplication.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorMultiplication.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);
		Vector3 division_position = new Vector3(operatorDivision.transform.position.x / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), operatorDivision.transform.position.y / SingletonMonoBehaviour<GameController>.Instance.GetUIRootRatio(), 0);

		// Same zone tests in the same order as setGrayOut, so the operator chosen on release is
		// the one highlighted during the drag.
		if (!(SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial()))
		{
			if (Vector3.Distance(lastTouchPosition, addition_position) < swipeDistance || addition_position.y < lastTouchPosition.y)
			{
				FirstNumber.operatorNumber = Operator.Addition;
				FirstNumber.SetOperatorSprite();
			}
			else if (Vector3.Distance(lastTouchPosition, subtraction_position) < swipeDistance || lastTouchPosition.x < subtraction_position.x)
			{
				FirstNumber.operatorNumber = Operator.Subtraction;
				FirstNumber.SetOperatorSprite();
			}
			else if (Vector3.Distance(lastTouchPosition, multiplication_position) < swipeDistance || lastTouchPosition.y < multiplication_position.y)
			{
				FirstNumber.operatorNumber = Operator.Multiplication;
				FirstNumber.SetOperatorSprite();
			}
			else if (Vector3.Distance(lastTouchPosition, division_position) < swipeDistance || division_position.x < lastTouchPosition.x)
			{
				FirstNumber.operatorNumber = Operator.Division;
				FirstNumber.SetOperatorSprite();
			}
			else
			{
				// Releasing outside every zone cancels: the number's operator and sprite go back
				// to None and nothing stays selected.
				SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("set_number", audioClip =>
				 {
					 audioSourceNumber.clip = audioClip;
					 audioSourceNumber.Play();
				 });
				FirstNumber.operatorNumber = Operator.None;
				FirstNumber.SetOperatorSprite();
				FirstNumber = null;
			}
		}
		else
		{
			// In the tutorial only the operator taught at the current step is accepted.
			if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState == StateQuestTutorial.TutorialSubState.Number2_Addition_Wait)
			{
				if (Vector3.Distance(lastTouchPosition, addition_position) < swipeDistance || addition_position.y < lastTouchPosition.y)
				{
					FirstNumber.operatorNumber = Operator.Addition;
					FirstNumber.SetOperatorSprite();
					// Choosing addition here advances the tutorial to its second-number step.
					SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState = StateQuestTutorial.TutorialSubState.Number2_Addition_2nd_Number;
				}
				else
				{
					// A wrong drag keeps FirstNumber only if it already carries an operator from
					// an earlier drag; otherwise the selection is dropped.
					if (FirstNumber.operatorNumber == Operator.None)
					{
						FirstNumber = null;
					}
				}
			}
			else if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState == StateQuestTutorial.TutorialSubState.Number2_Multiplication_Wait)
			{
				if (Vector3.Distance(lastTouchPosition, multiplication_position) < swipeDistance || lastTouchPosition.y < multiplication_position.y)
				{
					FirstNumber.operatorNumber = Operator.Multiplication;
					FirstNumber.SetOperatorSprite();
					// Choosing multiplication here advances the tutorial to its second-number
					// step.
					SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState = StateQuestTutorial.TutorialSubState.Number2_Multiplication_2nd_Number;
				}
				else
				{
					if (FirstNumber.operatorNumber == Operator.None)
					{
						FirstNumber = null;
					}
				}
			}
			else if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState == StateQuestTutorial.TutorialSubState.Number4_Wait)
			{
				if (Vector3.Distance(lastTouchPosition, addition_position) < swipeDistance || addition_position.y < lastTouchPosition.y)
				{
					// At this step addition is accepted without changing the tutorial state.
					FirstNumber.operatorNumber = Operator.Addition;
					FirstNumber.SetOperatorSprite();
				}
				else
				{
					if (FirstNumber.operatorNumber == Operator.None)
					{
						FirstNumber = null;
					}
				}
			}
			else
			{
				// At any other tutorial step no operator can be set and the selection is cleared.
				SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("set_number", audioClip =>
				 {
					 audioSourceNumber.clip = audioClip;
					 audioSourceNumber.Play();
				 });
				FirstNumber = null;
			}
		}
	}

	// 数値をランダムにセット
	public IEnumerator SetNewNumbers(float time)
	{
		// After the wait the round restarts: the combination counter goes to zero, selection and
		// all number objects are cleared, and four fresh numbers are dealt at random spots.
		yield return new WaitForSeconds(time);

		SingletonMonoBehaviour<StateQuest>.Instance.times = 0;
		InitializeAnswer();
		DeleteNumbers();

		for (int counter = 1; counter <= 4; counter++)
		{
			// Integer Random.Range excludes the upper bound, so each number is 1 to 9.
			int randomNumber = Random.Range(1, 10);
			SetNewNumber(randomNumber);
		}
	}

	// 数値をセット
	public void SetNewNumber(int number, Vector3 position = default(Vector3))
	{
		// Colour type 0 to 6, upper bound again exclusive; it picks the material and is later
		// copied into attack models as numberType.
		int randomNumberType = Random.Range(0, 7);

		// Tutorial numbers get fixed types: 2 and 5 get 3, 8 gets 1, 3 gets 0 and 4 gets 4; a
		// number not listed, such as 1, keeps its random type.
		if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
		{
			if (number == 2)
			{
				randomNumberType = 3;
			}

			if (number == 8)
			{
				randomNumberType = 1;
			}

			if (number == 5)
			{
				randomNumberType = 3;
			}

			if (number == 3)
			{
				randomNumberType = 0;
			}

			if (number == 4)
			{
				randomNumberType = 4;
			}
		}

		SingletonMonoBehaviour<AssetDownload>.Instance.SetMusic("list", audioClip =>
          {
              audioSourceNumber.clip = audioClip;
              audioSourceNumber.Play();
          });

		GameObject newNumberObject = (GameObject)Instantiate(Resources.Load("Number/Number"));
		Number newNumber = newNumberObject.GetComponent<Number>();
		// Materialを変える
		Material colorMaterial = Resources.Load("Number/Number" + randomNumberType + "Material") as Material;
		newNumber.numberMeshRenderer.material = colorMaterial;

		// Numbers are parented under the quest camera object, which DeleteNumbers later searches.
		newNumberObject.transform.SetParent(SingletonMonoBehaviour<StateQuestCamera>.Instance.gameObject.transform);

		Vector3 newPosition = position;

		// A zero position, including the default argument, means pick a random spot; a caller
		// cannot place a number exactly at the origin.
		if (position == Vector3.zero)
		{
			// Draws a column and depth until the spot is at least 100 units from every tracked
			// number in x and z; there is no retry limit.
			while (true)// 数値の位置が被らないようにチェック
			{
				// Five columns, each with its own depth range drawn below.
				float[] xPositions = new float[] { 100, 150, 200, 250, 300 };
				int randomXPosition = Random.Range(0, 5);
				float x = xPositions[randomXPosition];
				float z = 0;

				if (randomXPosition == 0)
				{
					z = Random.Range(-100f, 0f);
				}
				else if (randomXPosition == 1)
				{
					z = Random.Range(-150f, -50f);
				}
				else if (randomXPosition == 2)
				{
					z = Random.Range(-250f, 200f);
				}
				else if (randomXPosition == 3)
				{
					z = Random.Range(-300f, -50f);
				}

				if (randomXPosition == 4)
				{
					z = Random.Range(-300f, -150f);
				}

				// Candidate and existing numbers are compared at the same height y, so only x and
				// z count toward the spacing. A candidate at (150, 300, -100) against a number at
				// (100, 320, -80) gives a distance of about 54 and is redrawn.
				float tolerance = 100;
				float y = 300;
				newPosition = new Vector3(x, y, z);

				if (numberObject1 != null)
				{
					Vector3 check_position = new Vector3(numberObject1.transform.localPosition.x, y, numberObject1.transform.localPosition.z);
					if (Vector3.Distance(newPosition, check_position) < tolerance)
					{
						continue;
					}
				}

				if (numberObject2 != null)
				{
					Vector3 check_position = new Vector3(numberObject2.transform.localPosition.x, y, numberObject2.transform.localPosition.z);
					if (Vector3.Distance(newPosition, check_position) < tolerance)
					{
						continue;
					}
				}

				if (numberObject3 != null)
				{
					Vector3 check_position = new Vector3(numberObject3.transform.localPosition.x, y, numberObject3.transform.localPosition.z);
					if (Vector3.Distance(newPosition, check_position) < tolerance)
					{
						continue;
					}
				}

				if (numberObject4 != null)
				{
					Vector3 check_position = new Vector3(numberObject4.transform.localPosition.x, y, numberObject4.transform.localPosition.z);
					if (Vector3.Distance(newPosition, check_position) < tolerance)
					{
						continue;
					}
				}

				// 格納
				newPosition = new Vector3(x, y + Random.Range(0f, 100f), z);
				break;
			}
		}

		newNumberObject.transform.localPosition = newPosition;
		newNumberObject.transform.localScale = new Vector3(1, 1, 1);

		// Value and type are written after placement; the label shows the value as text.
		Number comparisonNumber = newNumberObject.GetComponent<Number>();
		comparisonNumber.numberTextLabel.text = number.ToString();
		comparisonNumber.number = number;
		comparisonNumber.type = randomNumberType;

		// The first empty slot takes the new object; when all four are full it is still shown and
		// later deleted, but it takes no part in spacing checks.
		if (numberObject1 == null)
		{
			numberObject1 = newNumberObject;
		}
		else if (numberObject2 == null)
		{
			numberObject2 = newNumberObject;
		}
		else if (numberObject3 == null)
		{
			numberObject3 = newNumberObject;
		}
		else if (numberObject4 == null)
		{
			numberObject4 = newNumberObject;
		}
	}

	/// <summary>
	/// Fixed tutorial layouts chosen by battle count; any other count clears the board and spawns
	/// nothing. Explicit positions skip the random placement in SetNewNumber.
	/// </summary>
	public IEnumerator SetTutorialNumbers(float time)
	{
		yield return new WaitForSeconds(time);

		SingletonMonoBehaviour<StateQuest>.Instance.times = 0;

		InitializeAnswer();
		DeleteNumbers();

		// Battle 1 deals 2 and 8, which sum to ten; battle 2 deals 2 and 5, whose product is ten;
		// battle 3 deals 1 to 4, which sum to ten.
		if (SingletonMonoBehaviour<StateQuest>.Instance.battleCount == 1)
		{
			SetNewNumber(2, new Vector3(150, 200, -100));
			SetNewNumber(8, new Vector3(300, 300, -220));
		}
		else if (SingletonMonoBehaviour<StateQuest>.Instance.battleCount == 2)
		{
			SetNewNumber(2, new Vector3(150, 200, -100));
			SetNewNumber(5, new Vector3(300, 300, -220));
		}
		else if (SingletonMonoBehaviour<StateQuest>.Instance.battleCount == 3)
		{
			SetNewNumber(1, new Vector3(50, 200, 0));
			SetNewNumber(2, new Vector3(200, 250, -50));
			SetNewNumber(3, new Vector3(200, 300, -220));
			SetNewNumber(4, new Vector3(325, 350, -250));
		}
	}

	// 数値を削除
	public void DeleteNumbers()
	{
		// Collects every Number component under the camera object, not only the four slots, so
		// untracked extra numbers go too; GetComponentsInChildren without an argument skips
		// inactive children.
		List<GameObject> removeObject = new List<GameObject>();
		Number[] childs = SingletonMonoBehaviour<StateQuestCamera>.Instance.gameObject.GetComponentsInChildren<Number>();
		foreach (Number child in childs)
		{
			removeObject.Add(child.gameObject);
		}

		foreach (GameObject target in removeObject)
		{
			Destroy(target);
		}

		// Slots are cleared at once because Destroy only takes effect at the end of the frame.
		numberObject1 = null;
		numberObject2 = null;
		numberObject3 = null;
		numberObject4 = null;
	}

	// ゲームシステム処理
	void checkAnswer(int new_number)
	{
		// Scores one combination; times counts combinations since the last deal, and four numbers
		// allow three. Before the third, reaching ten breaks the combo and any other result is
		// dealt back as a new number; on the third, ten adds combo and anything else fails. For 1,
		// 2, 3, 4: 1+2=3, 3+3=6, 6+4=10 scores on the third. Nothing is scored once the enemy is
		// down.
		if (SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsAlive() == false)
		{
			return;
		}

		// -1 marks a rejected operation, which does not count toward times.
		if (new_number == -1)
		{
			return;
		}

		SingletonMonoBehaviour<StateQuest>.Instance.times++;

		if (SingletonMonoBehaviour<StateQuest>.Instance.times == 3)
		{
			if (new_number == 10)
			{
				SingletonMonoBehaviour<StateQuestCombo>.Instance.AddCombo();
				SingletonMonoBehaviour<StateQuestCombo>.Instance.PlayComboSound();
			}
			else
			{
				SingletonMonoBehaviour<StateQuestCombo>.Instance.FailureCombo(true);
			}
		}
		else
		{
			if (new_number == 10)
			{
				SingletonMonoBehaviour<StateQuestCombo>.Instance.FailureCombo(false);
			}
			else
			{
				SetNewNumber(new_number);
				SingletonMonoBehaviour<StateQuestCombo>.Instance.AddCombo();
				SingletonMonoBehaviour<StateQuestCombo>.Instance.PlayComboSound();
			}
		}

		// Plays for every accepted combination, not only ten, at the operator position set by
		// generateNewNumber.
		PlayTenAnimation(SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition);

		// Ten ends the set whether early or on the third combination; the skill count only rises
		// on the third.
		if (new_number == 10)
		{
			SingletonMonoBehaviour<StateQuestTutorial>.Instance.FadeGuide();

			if (SingletonMonoBehaviour<StateQuest>.Instance.times == 3)
			{
				SingletonMonoBehaviour<StateQuestSkill>.Instance.UpdateSkillCount();
			}
			correctAnswer(SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition);// 状態処理
		}
	}

	// 正解システム
	void correctAnswer(int ten_animation_position)
	{
		// Resolves a result of ten: an early ten plays quest_voice_good and resets the combo, a
		// third-step ten plays quest_voice_excellent. Outside the tutorial a new deal starts while
		// the enemy lives. AttackFlag stays true until the attack coroutine calls back, and that
		// callback also advances the tutorial.
		if (SingletonMonoBehaviour<StateQuest>.Instance.times < 3)
		{
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("quest_voice_good");
			SingletonMonoBehaviour<StateQuestCombo>.Instance.ResetCombo();
		}
		else
		{
			SingletonMonoBehaviour<SoundManager>.Instance.PlaySoundEffect("quest_voice_excellent");
		}

		InitializeAnswer();
		if (!(SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial()) && SingletonMonoBehaviour<StateQuestEnemy>.Instance.IsAlive())
		{
			// SetNewNumbers(0) still yields once before it resets times and redeals.
			StartCoroutine(SetNewNumbers(0));
		}
		SingletonMonoBehaviour<StateQuestAttack>.Instance.AttackFlag = true;
		try
		{
			StartCoroutine(SingletonMonoBehaviour<StateQuestAttack>.Instance.Attack(() =>
			{
				SingletonMonoBehaviour<StateQuestTutorial>.Instance.StateChange();
				SingletonMonoBehaviour<StateQuestAttack>.Instance.AttackFlag = false;
			}));
		}
		catch
		{
			// If starting the attack throws, the flag's value is logged and the flag is not reset.
			Debug.LogError("AttackFlag" + SingletonMonoBehaviour<StateQuestAttack>.Instance.AttackFlag);
		}
	}

	// pattern判定前の新たな数値を生成
	int generateNewNumber(Number second_number)
	{
		// Applies FirstNumber's operator to the pair, queues an attack model for the character
		// linked to that operator, and returns the result, or -1 when rejected. ComboPosition
		// records the operator as 1 to 4 and stays -1 on rejection. Tutorial rejections return
		// before the particle step, so both numbers stay on the board; a None operator matches no
		// branch yet still reaches the particle step.
		int new_number = -1;
		SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition = -1;

		if (FirstNumber.operatorNumber == Operator.Addition)
		{
			if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
			{
				if (!(SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState == StateQuestTutorial.TutorialSubState.Number2_Addition_Wait ||
						SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState == StateQuestTutorial.TutorialSubState.Number4_Wait))
				{
					return new_number;
				}
			}

			// Addition feeds character slot 1: its attack, heal and type, both number types, the
			// current combo and that slot's skill weights.
			SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition = 1;
			// キャラクター１に攻撃バフをかける
			StateQuestAttack.AttackModel model = new StateQuestAttack.AttackModel();
			model.attack = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.attack;
			model.heal = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel1.heal;
			model.characterPosition = 1;
			model.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel1.type;
			model.numberType1 = FirstNumber.type;
			model.numberType2 = second_number.type;
			model.combo = SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo();
			model.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character1AttackWeight;
			model.skillHealWeight = SingletonMonoBehaviour<StateQuest>.Instance.character1HealWeight;
			model.isFixing = false;
			SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackModelQueue(model, false);

			// For example 2 + 8 = 10.
			new_number = FirstNumber.number + second_number.number;
		}

		if (FirstNumber.operatorNumber == Operator.Subtraction)
		{
			// Subtraction and division are not accepted anywhere in the tutorial.
			if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
			{
				return new_number;
			}

			SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition = 2;
			// キャラクター2に攻撃バフをかける
			StateQuestAttack.AttackModel model = new StateQuestAttack.AttackModel();
			model.attack = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.attack;
			model.heal = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel2.heal;
			model.characterPosition = 2;
			model.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel2.type;
			model.numberType1 = FirstNumber.type;
			model.numberType2 = second_number.type;
			model.combo = SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo();
			model.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character2AttackWeight;
			model.skillHealWeight = SingletonMonoBehaviour<StateQuest>.Instance.character2HealWeight;
			model.isFixing = false;
			SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackModelQueue(model, false);

			// Always the larger minus the smaller, so the result is never negative: 3 and 7 give
			// 4, and equal numbers give 0, which can be dealt back as a 0 number.
			if (second_number.number < FirstNumber.number)
			{
				new_number = FirstNumber.number - second_number.number;
			}
			else
			{
				new_number = second_number.number - FirstNumber.number;
			}

		}

		if (FirstNumber.operatorNumber == Operator.Multiplication)
		{
			if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
			{
				if (!(SingletonMonoBehaviour<StateQuestTutorial>.Instance.tutorialSubState == StateQuestTutorial.TutorialSubState.Number2_Multiplication_Wait))
				{
					return new_number;
				}
			}

			SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition = 3;
			// キャラクター3に攻撃バフをかける
			StateQuestAttack.AttackModel model = new StateQuestAttack.AttackModel();
			model.attack = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.attack;
			model.heal = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel3.heal;
			model.characterPosition = 3;
			model.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel3.type;
			model.numberType1 = FirstNumber.type;
			model.numberType2 = second_number.type;
			model.combo = SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo();
			model.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character3AttackWeight;
			model.skillHealWeight = SingletonMonoBehaviour<StateQuest>.Instance.character3HealWeight;
			model.isFixing = false;
			SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackModelQueue(model, false);

			// For example 2 × 5 = 10.
			new_number = FirstNumber.number * second_number.number;
		}

		if (FirstNumber.operatorNumber == Operator.Division)
		{
			if (SingletonMonoBehaviour<StateQuestTutorial>.Instance.IsTutorial())
			{
				return new_number;
			}

			// Division takes the larger over the smaller and must leave no remainder: 8 and 2 give
			// 4, while 7 and 2 leave 1 and are rejected. Equal numbers take the else branch and
			// give 1. The zero checks keep a 0 from a subtraction out of the modulo.
			if (second_number.number < FirstNumber.number)
			{
				if (second_number.number == 0 || FirstNumber.number % second_number.number != 0)
				{
					// 数式が不適切なので、誘導
					SingletonMonoBehaviour<StateQuest>.Instance.Dialog = (GameObject)Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "わりきれないよ";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
					{
						SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
					};

					Destroy(FirstNumber.gameObject);
					Destroy(second_number.gameObject);
					SingletonMonoBehaviour<StateQuestCombo>.Instance.ResetCombo();
					SingletonMonoBehaviour<StateQuestAttack>.Instance.ResetQueue();
					StartCoroutine(SetNewNumbers(1));
					return new_number;
				}

				new_number = FirstNumber.number / second_number.number;
			}
			else
			{
				if (FirstNumber.number == 0 || second_number.number % FirstNumber.number != 0)
				{
					// 数式が不適切なので、誘導
					SingletonMonoBehaviour<StateQuest>.Instance.Dialog = (GameObject)Instantiate(Resources.Load("UIDialog"));
					SingletonMonoBehaviour<StateDialog>.Instance.message.text = "わりきれないよ";
					SingletonMonoBehaviour<StateDialog>.Instance.callback = () =>
					{
						SingletonMonoBehaviour<StateQuest>.Instance.Dialog = null;
					};

					Destroy(FirstNumber.gameObject);
					Destroy(second_number.gameObject);
					SingletonMonoBehaviour<StateQuestCombo>.Instance.ResetCombo();
					SingletonMonoBehaviour<StateQuestAttack>.Instance.ResetQueue();
					StartCoroutine(SetNewNumbers(1));
					return new_number;
				}

				new_number = second_number.number / FirstNumber.number;
			}

			// Combo position and the character-4 attack are set only after the division has
			// passed.
			SingletonMonoBehaviour<StateQuestCombo>.Instance.ComboPosition = 4;
			// キャラクター4に攻撃バフをかける
			StateQuestAttack.AttackModel model = new StateQuestAttack.AttackModel();
			model.attack = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.attack;
			model.heal = SingletonMonoBehaviour<StateQuestCharacter>.Instance.userCharacterModel4.heal;
			model.characterPosition = 4;
			model.characterType = SingletonMonoBehaviour<StateQuestCharacter>.Instance.masterCharacterModel4.type;
			model.numberType1 = FirstNumber.type;
			model.numberType2 = second_number.type;
			model.combo = SingletonMonoBehaviour<StateQuestCombo>.Instance.GetCombo();
			model.skillAttackWeight = SingletonMonoBehaviour<StateQuestAttack>.Instance.character4AttackWeight;
			model.skillHealWeight = SingletonMonoBehaviour<StateQuest>.Instance.character4HealWeight;
			model.isFixing = false;
			SingletonMonoBehaviour<StateQuestAttack>.Instance.SetAttackModelQueue(model, false);
		}

		// Started before checkRaycast clears FirstNumber; the coroutine's code up to its first
		// yield runs inside this call, so it still sees the first number.
		StartCoroutine(setNumberParticles(second_number.gameObject));

		return new_number;
	}

	/// <summary>
	/// Replaces the two numbers with particles in sequence: the first at once, the second 0.25 s
	/// later, then removes the first particle after 0.75 s more and the second after a further 0.25
	/// s, 1.25 s in all.
	/// </summary>
	IEnumerator setNumberParticles(GameObject second_number_object)
	{
		if (FirstNumber.gameObject != null)
		{
			numberParticle1 = (GameObject)Instantiate(Resources.Load("Particles/NumberParticle"));
			numberParticle1.transform.SetParent(SingletonMonoBehaviour<StateQuestCamera>.Instance.gameObject.transform);
			numberParticle1.transform.localPosition = FirstNumber.gameObject.transform.localPosition;
			numberParticle1.transform.localScale = Vector3.one;
			Destroy(FirstNumber.gameObject);
		}

		yield return new WaitForSeconds(0.25f);

		if (second_number_object.gameObject != null)
		{
			numberParticle2 = (GameObject)Instantiate(Resources.Load("Particles/NumberParticle"));
			numberParticle2.transform.SetParent(SingletonMonoBehaviour<StateQuestCamera>.Instance.gameObject.transform);
			numberParticle2.transform.localPosition = second_number_object.transform.localPosition;
			numberParticle2.transform.localScale = Vector3.one;
			Destroy(second_number_object);
		}

		yield return new WaitForSeconds(0.75f);

		if (numberParticle1 != null && numberParticle1.gameObject != null)
		{
			Destroy(numberParticle1.gameObject);
		}

		yield return new WaitForSeconds(0.25f);

		if (numberParticle2 != null && numberParticle2.gameObject != null)
		{
			Destroy(numberParticle2.gameObject);
		}
	}

	/// <summary>
	/// Values 1 to 4 match the ComboPosition set per operator; any other value, such as -1, plays
	/// nothing. The object is activated before playing so the animation can run.
	/// </summary>
	public void PlayTenAnimation(int ten_animation_position)
	{
		if (ten_animation_position == 1)
		{
			tenAnimationAddition.gameObject.SetActive(true);
			tenAnimationAddition.Play();
		}
		else if (ten_animation_position == 2)
		{
			tenAnimationSubtraction.gameObject.SetActive(true);
			tenAnimationSubtraction.Play();
		}
		else if (ten_animation_position == 3)
		{
			tenAnimationMultiplication.gameObject.SetActive(true);
			tenAnimationMultiplication.Play();
		}
		else if (ten_animation_position == 4)
		{
			tenAnimationDivision.gameObject.SetActive(true);
			tenAnimationDivision.Play();
		}
	}

	/// <summary>
	/// None marks a number with no operator chosen; setOperator sets it when a drag is cancelled.
	/// </summary>
	public enum Operator
	{
		None,
		Addition,
		Subtraction,
		Multiplication,
		Division
	}
}
