/*
 * Shows one star rating and the shot indicators for a hole, tracking whether one player can still
 * earn that star. Init clones the indicator once for each shot between the next lower rating and
 * this one. Score changes then mark spent shots and the star as expired. Each ball coming to rest
 * rechecks validity and starts or stops a flashing star. IsValid raises OnValidityChanged only
 * when its value actually changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Peltelix.Core;

public class StarGroup : MonoBehaviour {

	private int _numShots;
	private int _numStars;
	private int _nextNumShots;

	private List<Image> _extraStars = new List<Image>();
	
	public Image Star;
	public Sprite ExpiredStarSprite;
	public Sprite ValidStarSprite;
	public Image ExtraStar;
	public Image ShotIndicator;
	public Sprite ExpiredShotSprite;
	public Sprite ValidShotSprite;

	public float ExpiredAlpha = 0.7f;

	private PlayerInfo _player;

	private List<Image> _shotItems = new List<Image>();

	public Action OnValidityChanged;
	
	[NonSerialized] private bool _isValid;
	public bool IsValid
	{
		get => _isValid;
		private set
		{
			if (_isValid != value)
			{
				_isValid = value;
				
				OnValidityChanged?.Invoke();
			}
		}
	}

	public RectTransform Rect { get; private set; }
	
	public void Init(int numShots, int numStars, int nextLowestNumShots, PlayerInfo player)
	{
		_numShots = numShots;
		_numStars = numStars;
		_nextNumShots = nextLowestNumShots;
		_player = player;

		gameObject.SetActive(true);
		
		// For numShots 5 and nextLowestNumShots 3, this builds two indicators: the existing one
		// and one copy under the same parent.
		for(int i = 0; i < numShots - nextLowestNumShots; i++)
		{
			Image image;
			if (i == 0)
				image = ShotIndicator;
			else
				image = Instantiate(ShotIndicator, ShotIndicator.transform.parent);

			_shotItems.Add(image);

			image.overrideSprite = ValidShotSprite;
		}

		Rect = GetComponent<RectTransform>();

		IsValid = true;
	}

	private void OnEnable()
	{
		GameScene.OnScoreChanged += OnScoreChanged;
		GolfBall.OnAnyBallRest += OnBallRest;
	}

	private void OnDisable()
	{
		GameScene.OnScoreChanged -= OnScoreChanged;
		GolfBall.OnAnyBallRest -= OnBallRest;
	}
	
	private void OnScoreChanged(PlayerInfo player, int newScore)
	{
		if (player == _player)
		{
			for(int i = 0; i < _numShots - _nextNumShots; i++)
			{
				// Continuing that example, indicator 0 expires once the score passes 3, and
				// indicator 1 once it passes 4.
				_shotItems[i].overrideSprite = newScore > i + _nextNumShots ? ExpiredShotSprite : ValidShotSprite;
				_shotItems[i].color = _shotItems[i].color.SetAlpha(newScore > i + _nextNumShots ? ExpiredAlpha : 1.0f);
			}

			IsValid = (newScore <= _numShots);

			Star.overrideSprite = IsValid ? ValidStarSprite : ExpiredStarSprite;
			Star.color = Star.color.SetAlpha(IsValid ? 1.0f : ExpiredAlpha);

			if (_isFlashing)
			{
				if (_player.NumShotsThisHole == 0 || !IsValid)
				{
					_isFlashing = false;
					StopAllCoroutines();
				}
			}
		}
	}

	private void OnBallRest(GolfBall ball)
	{
		// This uses a strict less-than, whereas OnScoreChanged keeps the star valid at a score
		// equal to _numShots.
		IsValid = _player.NumShotsThisHole < _numShots;

		Star.overrideSprite = IsValid ? ValidStarSprite : ExpiredStarSprite;
		Star.color = Star.color.SetAlpha(IsValid ? 1.0f : ExpiredAlpha);

		// Flashing starts when the shot count is one below the hole's adventure stroke
		// requirement; StopAllCoroutines ends it.
		if (IsValid && _player.NumShotsThisHole == GameScene.CurrentHole.StrokeRequirementForAdventure - 1)
		{
			if (!_isFlashing)
			{
				StartCoroutine(DoFlashAnim());
			}
		}
		else if (_isFlashing)
		{
			_isFlashing = false;
			StopAllCoroutines();
		}
	}

	private bool _isFlashing;

	private IEnumerator DoFlashAnim()
	{
		_isFlashing = true;
		var fadingOut = true;
		var color = Star.color;
		while (true)
		{
			yield return null;

			// Alpha moves by one unit per second of game time, so each full fade out or in takes
			// one second.
			color.a = Mathf.MoveTowards(color.a, (fadingOut ? 0 : 1), GameTime.DeltaTime);
			Star.color = color;

			if (fadingOut && color.a == 0)
			{
				fadingOut = false;
			}
			else if (!fadingOut && color.a == 1)
			{
				fadingOut = true;
			}
		}
	}
}
