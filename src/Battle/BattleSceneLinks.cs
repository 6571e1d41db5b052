/*
 * Holds inspector-assigned references to the battle scene's camera, raycaster, card slots, energy
 * and health displays, end-of-battle UI, scene roots, background tints, control buttons and combat
 * effect prefabs, so other battle code can reach them through one component. It has no behaviour
 * of its own. The Space and Header attributes only group the fields visually in the Unity
 * inspector.
 */
using TCG.Battle.Card;
using TCG.Effects;
using TCG.EndOfBattle;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Battle
{
    public class BattleSceneLinks : MonoBehaviour
    {
        [SerializeField]
        public Camera battleCamera;
        [SerializeField]
        public PhysicsRaycaster physicsRaycaster;
        /// <summary>
        /// Player and opponent table slots are separate arrays, and nothing here requires them to
        /// have the same length.
        /// </summary>
        [SerializeField]
        public BattleCardSlot[] playerTableCardSlots;
        [SerializeField]
        public BattleCardSlot[] opponentTableCardSlots;
        [SerializeField]
        public HandCardSlot[] handCardSlots;
        [SerializeField]
        public StackPresenter stackPresenter;
        [SerializeField]
        public SegmentedEnergyBarPresenter playerEnergy;
        [SerializeField]
        public SegmentedEnergyBarPresenter opponentEnergy;
        [SerializeField]
        public TextMeshProUGUI timing;
        [SerializeField]
        public GameObject startTimer;

        [SerializeField, Space(8)]
        public HealthBarPresenter playerHealth;
        /// <summary>
        /// Screen positions for the player's damage display, one per entry; which entry is used is
        /// decided by the code that reads this array.
        /// </summary>
        [SerializeField]
        public Vector3[] playerDamagePositions;
        [SerializeField]
        public HealthVignet playerHealthVignet;
        [SerializeField]
        public HealthBarPresenter opponentHealth;
        [SerializeField]
        public Vector3[] opponentDamagePositions;

        [SerializeField, Space(8)]
        public EndOfBattlePresenter endOfBattlePresenter;
        [SerializeField]
        public GameObject uiRoot;
        [SerializeField]
        public GameObject battleRoot;

        [SerializeField, Header("Background")]
        public Image background;
        /// <summary>
        /// Two alternative tints for the background image, one for a victory and one for a defeat;
        /// this component never applies them itself.
        /// </summary>
        [SerializeField]
        public UnityEngine.Color victoryBackgroundColor;
        [SerializeField]
        public UnityEngine.Color defeatBackgroundColor;


        [SerializeField, Space(8)]
        public GameObject speedButton;
        [SerializeField]
        public GameObject pauseButton;

        [SerializeField, Header("Prefabs")]
        public GameObject attackEffectPrefab;
        [SerializeField]
        public GameObject rampageEffectPrefab;
        [SerializeField]
        public GameObject strikeBackEffectPrefab;
    }
}
