/*
 * Drives one card view in the card collection at a given level: rarity-based frame sprites, trait
 * icons sized from the layout width, and localized energy, damage and health numbers. SetCard
 * caches the card, level and width and rebuilds only when one of them changes. SetRotation,
 * SetScale, SetColored and FadeOut then change how the built card looks while it moves in a
 * scroller. The Explain methods open a TraitExplanationAlert with a formatted text for each stat.
 */
using System;
using System.Collections;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Battle;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
  /// <summary>
  /// Controller for a card at a particular level seen in Card Collection
  /// </summary>
  public class CardAtLevelPresenter : MonoBehaviour
  {
    // Card background image
    [SerializeField] private Image backImage;

    // Front image
    [SerializeField] private Image frontImage;

    // Card image
    [SerializeField] private Image cardImage;
   
    // Energy type image
    [SerializeField] private Image energyImage;

    // Health type image
    [SerializeField] private Image healthImage;

    // Damage image
    [SerializeField] private Image damageImage;

    // Rarities
    [SerializeField] private CardFrameImages cardRarityImages;

    // Level label
    [SerializeField] private TextMeshProUGUI levelLabel;

    // Trait icons
    [SerializeField] private TraitIconController icons;

    // Stats
    [SerializeField] private GameObject stats;

    // Colored material
    [SerializeField] private Material colorMaterial;

    // Grayscale material
    [SerializeField] private Material grayscaleMaterial;

    // Energy stat
    [SerializeField] private TextMeshProUGUI energyStat;

    // Damage stat
    [SerializeField] private TextMeshProUGUI damageStat;

    // Health stat
    [SerializeField] private TextMeshProUGUI healthStat;

    // Canvas group
    [SerializeField] private CanvasGroup canvasGroup;

    // Card level
    public int CardLevel { get; private set;}

    // Layout element
    [SerializeField] private LayoutElement layoutElement;

    // Card data 
    public CardProperties Card { get; private set;}

    // Card root
    [SerializeField] private Transform cardRoot;

    // Card trait icon controller
    public TraitIconController TraitIcons { get { return icons; } }

    /// <summary>
    /// Set card
    /// </summary>
    public void SetCard(CardProperties card, int level, float width)
    {
      // Early exit when nothing changed. layoutElement.minWidth also serves as the cached width,
      // which is why it is written last.
      if(card == Card && CardLevel == level && layoutElement.minWidth == width)
        return;

      // Card and CardLevel must be stored before SetTraitIcons and SetProperties run, because both
      // read these properties rather than taking parameters.
      Card = card;

      CardLevel = level;

      // Set images
      cardImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(card.SpriteIdentifier);
      frontImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
      backImage.sprite = cardRarityImages.GetBackImage2D(card.Rarity);

      SetTraitIcons(width);

      SetProperties();

      layoutElement.minWidth = width;
    }

    /// <summary>
    /// Sets rotation
    /// </summary>
    public void SetRotation(float degrees)
    {
      // Determine if the card should display the back (if it is facing away from us)
      bool showFront = degrees > -90 && degrees < 90;
      backImage.gameObject.SetActive(!showFront);
      frontImage.gameObject.SetActive(showFront);
      icons.gameObject.SetActive(showFront);
      stats.SetActive(showFront);

      // Normalize rotation
      float normRot = degrees;
      // Folds the angle into [-90, 90) before applying it. For example, 120 becomes -60 and -150
      // becomes 30.
      while (normRot < -90)
        normRot += 180;
      while (normRot >= 90)
        normRot -= 180;

      transform.rotation = Quaternion.AngleAxis(normRot, Vector3.up);

      // Scale the card smaller as it turns to simulate further parts of the scroller
      float normRotationF = Mathf.Abs(degrees / 180);
      float scaleF = 1 - 0.1f * normRotationF;
      transform.localScale = new Vector3(scaleF, scaleF, scaleF);
    }

    public void SetScale(float scale)
    {
      cardRoot.localScale = Vector3.one * scale;
    }

    
    /// <summary>
    /// Sets whether the card should be colored or grayscale
    /// </summary>
    public void SetColored(bool colored)
    {
      // All six images switch material together, so the whole card turns coloured or grey at once.
      // The level and stat texts are left as they are.
      if(colored)
      {
        cardImage.material = colorMaterial;
        frontImage.material = colorMaterial;
        backImage.material = colorMaterial;
        energyImage.material = colorMaterial;
        healthImage.material = colorMaterial;
        damageImage.material = colorMaterial;
      }
      else
      {
        cardImage.material = grayscaleMaterial;
        frontImage.material = grayscaleMaterial;
        backImage.material = grayscaleMaterial;
        energyImage.material = grayscaleMaterial;
        healthImage.material = grayscaleMaterial;
        damageImage.material = grayscaleMaterial;
      }
    }

    public void FadeOut(float seconds, Action callback = null)
    {
      // Each call starts its own coroutine, and the callback fires once alpha has reached 0.
      StartCoroutine(FadeOutRoutine(seconds, callback));
    }

    public void ResetFadeOut()
    {
      canvasGroup.alpha = 1;
    }

    /// <summary>
    /// Sets trait icons
    /// </summary>
    private void SetTraitIcons(float width)
    {
      // Example: a width of 300 gives icons of size 100, in a strip 100 wide and 300 tall, moved
      // 75 down from its anchor.
      float size = width / 3;
      float verticalDisplacement = width / 4;

      RectTransform traitTransform = icons.transform as RectTransform;
      traitTransform.sizeDelta = new Vector2(size, width);
      traitTransform.anchoredPosition = Vector3.down * verticalDisplacement;

      icons.Initialize(Card, CardLevel, false, size);
    }

    private void SetProperties()
    {
      TextLocalizer.SetOriginalText(levelLabel, Localization.Integer(CardLevel), true, true);
      // Energy cost is the same at every level, while damage and health are looked up for
      // CardLevel.
      TextLocalizer.SetOriginalText(energyStat, Localization.Integer(Card.EnergyCost), true, true);
      TextLocalizer.SetOriginalText(damageStat, Localization.Integer(Card.GetAttackAtLevel(CardLevel)), true, true);
      TextLocalizer.SetOriginalText(healthStat, Localization.Integer(Card.GetHealthAtLevel(CardLevel)), true, true);
    }

    private IEnumerator FadeOutRoutine(float seconds, Action callback = null)
    {
      // When seconds is 0 or less the loop never runs, so alpha drops to 0 and the callback fires
      // before FadeOut returns. Otherwise alpha falls linearly; for example, halfway through a
      // 2-second fade it is 0.5.
      float currentTime = 0.0f;
      while(currentTime < seconds)
      {
        currentTime += Time.deltaTime;
        canvasGroup.alpha = Mathf.Lerp(1, 0, currentTime / seconds);
        yield return null;
      }

      canvasGroup.alpha = 0;
      EventTools.Fire(callback);
    }

    public void ExplainEnergy()
    {
      ExplainStat(Localization.Key("energy_explanation"));
    }

    public void ExplainDamagePerSecond()
    {
      // The damage, damage-per-second and health texts insert the singular creature-type word into
      // their localized pattern. The energy text is used as it stands.
      ExplainStat(Localization.Format(Localization.Key("damage_per_second_explanation"), SharedKeys.GetCreatureTypeSingular()));
    }

    public void ExplainDamage()
    {
      ExplainStat(Localization.Format(Localization.Key("damage_explanation"), SharedKeys.GetCreatureTypeSingular()));
    }

    public void ExplainHealth()
    {
      ExplainStat(Localization.Format(Localization.Key("health_explanation"), SharedKeys.GetCreatureTypeSingular()));
    }

    private void ExplainStat(Localization.RawString localization)
    {
      // The explanation is set inside the Show callback, on the alert instance that
      // AlertController provides.
      AlertController.Instance.Show<TraitExplanationAlert>((x) => x.ShowExplanation(localization));
    }
  }
}
