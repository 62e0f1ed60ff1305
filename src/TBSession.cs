/// <summary>
/// Session start also resets the current cut-scene character's active status, if there is one, and
/// zeroes eatenFood before the base start runs.
/// </summary>
public class TBSession : Session
{
    public int eatenFood;

    #region overrides
    public override void StartSession(Limitation limitationType)
    {
        if(CutSceneManager.Instance.CurrentCharacter != null)
        {
            CutSceneManager.Instance.CurrentCharacter.ResetCharacterActiveStatus();
        }
        eatenFood = 0;
        base.StartSession(limitationType);
    }
    #endregion
}
