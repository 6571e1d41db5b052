/*
 * A level-up reward alert that titles the new level and animates the player's health gain from the
 * old level to the new one. Init computes both health values from a fresh PlayerProperties, passes
 * them to the number animator and plays the Enter animation. Cancellable is false, and
 * OnContinuePressed plays Exit and then hides the alert.
 */
using UnityEngine;
using TMPro;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Properties;

namespace TCG.UI
{
  public class LevelupAlert : Alert
  {
    [SerializeField] private TextMeshProUGUI levelReachedText;

    [SerializeField] private Animator animator;

    public int Health { get; private set; }

    public int DeltaHealth { get; private set; }

    [SerializeField] private NumberChangeAnimator healthAnimator;

    public override bool Cancellable { get { return false; } }

    public void Init(int oldLevel, int newLevel)
    {
      TextLocalizer.SetOriginalText(levelReachedText, Localization.Format(Localization.Key("LEVEL_UP_REWARD_TITLE"), Localization.Integer(newLevel)), true, true);

      PlayerProperties dummyPlayerProperties = new PlayerProperties();
      // Levels below 1 count as 0 health, so going from level 0 to level 1 animates a gain equal
      // to the full level-1 health.
      int oldHealth = Mathf.RoundToInt( oldLevel >= 1 ? dummyPlayerProperties.GetPlayerHealthAtLevel(oldLevel) : 0.0f);
      int newHealth = Mathf.RoundToInt( newLevel >= 1 ? dummyPlayerProperties.GetPlayerHealthAtLevel(newLevel) : 0.0f);

      SetHealth(oldHealth, newHealth - oldHealth);

      animator.SetTrigger("Enter");
    }

    public void SetHealth(int health, int deltaHealth)
    {
      Health = health;
      DeltaHealth = deltaHealth;
      healthAnimator.SetNumberChange(DeltaHealth, Health);
    }

    public void OnContinuePressed()
    {
      animator.SetTrigger("Exit");
      Hide();
    }
  }
}
