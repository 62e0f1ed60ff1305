/*
 * Counts the score label up toward ScoreAssistant's score with an ease-out of about one second
 * after each change. It exposes the rounded shown value as CurrentScoreVisual, which ScoreBar
 * reads. While the count is moving it holds one request on the session's
 * PauseBoardProgressionRequests.
 */
using UnityEngine;
using TMPro;

public class ScoreCounter : MonoBehaviour 
{
	[SerializeField]
	TMP_Text ScoreLabel;
    public float ScoreCountUpDuration = 1f;


    float _previousScore;
    float _currentScoreVisual;
    float _currentScore;
    float _scoreIncrementSpeed;
    float _lastScoreChangeTimestamp;
    bool _updatingScore;

    public int CurrentScoreVisual
    {
        get
        {
            return Mathf.RoundToInt(_currentScoreVisual);
        }
    }


    public void Initialize()
    {
        _previousScore = -1;
        _currentScoreVisual = MonoService<ScoreAssistant>.Instance.Score.Value;
        _currentScore = MonoService<ScoreAssistant>.Instance.Score.Value;
    }


    void Awake()
    {
        ScoreLabel = GetComponent<TMP_Text>();
    }

    void OnEnable()
    {
        Initialize();

		ScoreLabel.text = Mathf.RoundToInt(_currentScoreVisual).ToString();
    }

    void OnDisable()
    {
        SetUpdatingScore(false);
    }

    

    void Update()
    {
        if (Board.Active == null)
            return;

        if (_currentScore != MonoService<ScoreAssistant>.Instance.Score.Value)
        {
            // Each change restarts the ease from the value shown at that moment.
            _previousScore = _currentScoreVisual;
            _lastScoreChangeTimestamp = Time.time;
        }

        _currentScore = MonoService<ScoreAssistant>.Instance.Score.Value;

        if (_currentScore < _currentScoreVisual)
        {
            // A lower score drops the shown value to 0, which forces the branch below; the lerp
            // then recomputes the value from _previousScore.
            _currentScoreVisual = 0;
        }

        if (_currentScore != _currentScoreVisual)
        {
            SetUpdatingScore(true);

            // progress is seconds since the last change, capped at 1; the curve 1-(1-p)² eases
            // out, so p 0.5 gives 75% of the way.
            float progress = Mathf.Clamp01(Time.time - _lastScoreChangeTimestamp);
            _currentScoreVisual = Mathf.Lerp(_previousScore, _currentScore, 1 - (1 - progress) * (1 - progress));
            ScoreLabel.text = Mathf.RoundToInt(_currentScoreVisual).ToString();
        }
        else
        {
            SetUpdatingScore(false);
        }
    }

    /// <summary>
    /// Only a change of state moves the session counter, so each component adds at most one
    /// request, and OnDisable releases it.
    /// </summary>
    void SetUpdatingScore (bool value)
    {
        if (_updatingScore == true && value == false) {
            MonoService<SessionAssistant>.Instance.CurrentSession.PauseBoardProgressionRequests--;
        }
        else if (_updatingScore == false && value == true) {
            MonoService<SessionAssistant>.Instance.CurrentSession.PauseBoardProgressionRequests++;
        }
        _updatingScore = value;
    }
}
