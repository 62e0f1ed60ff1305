/*
 * A boost button on the level screen that shows and changes one boost's state for the active
 * board's character. On enable it refreshes from BoostsAssistant and refreshes again whenever
 * OnBoostAmountChanged is broadcast. It ignores clicks until the LevelStartDescription page stops
 * playing. A click on an active boost deselects it and a click on a stocked boost selects it. A
 * click on an empty boost writes the boost, character and icon into static fields and opens
 * BoostShopPopup, which reads them on enable. A realtime deadline debounces clicks, and the
 * animation finish callback clears it early.
 */
namespace Boosts
{
    using static TBCharacter;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class BoostUIItem : MonoBehaviour, IPointerClickHandler
    {
        public Boost BoostType;
        public GameObject BxAddBoost;
        public BoosterVariant[] BoosterVariants;
        public TMPro.TextMeshProUGUI[] AmmountCounters;
        public UnityEngine.UI.Image[] BoostColorIcons;

        private BoostState _boostState;
        private int _amount;
        private bool _isBoostUIAnimating = false;
        private Animator _animator;       
        /// <summary>
        /// Seconds of unscaled real time during which further clicks are ignored; _buttonTimeout
        /// holds the absolute deadline, so with 0.5 a click at 10.0 blocks clicks until 10.5.
        /// </summary>
        public float ButtonTimeout = 0.5f;
        private float _buttonTimeout = 0;

        /// <summary>
        /// Stays false until EnableInteractionAfterScreenDone finishes; OnClick checks it first.
        /// </summary>
        private bool _allowInteraction = false;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            OnClick();
        }

        private Sprite _currentSprite;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {            
            _isBoostUIAnimating = false;
            UpdateView();
            // Removed again in OnDisable, so only enabled buttons react to amount changes.
            SharedCore.Messenger.AddListener(BoostsAssistant.OnBoostAmountChanged, UpdateView);

            _allowInteraction = false;
            StartCoroutine(EnableInteractionAfterScreenDone());
        }

        /// <summary>
        /// Polls once per frame until the LevelStartDescription page stops playing, then waits one
        /// more frame before accepting clicks.
        /// </summary>
        System.Collections.IEnumerator EnableInteractionAfterScreenDone()
        {
            var LevelStartDescriptionPage = MonoService<UIAssistant>.Instance.GetPage("LevelStartDescription");
            while (LevelStartDescriptionPage.IsPlaying)
            {
                yield return 0;
            }
            yield return 0;
            _allowInteraction = true;
        }

        private void OnDisable()
        {
            SharedCore.Messenger.RemoveListener(BoostsAssistant.OnBoostAmountChanged, UpdateView);
        }

        #region PublicFunctions

        public void UpdateView()
        {
            // Without an active board and level there is no character to look up, so the view
            // keeps its current look.
            if (Board.Active == null || Board.Active.Level == null)
            {
                return;
            }

            _boostState = MonoService<BoostsAssistant>.Instance.GetBoostState(BoostType, Board.Active.Level.Character);
            // The animator's State becomes 1 when the state's underlying value is 0, and 0 for
            // every other state.
            _animator.SetInteger("State", (int)_boostState == 0 ? 1 : 0);

            SetButtonState();
            SetAmountCounters();
        }

        public void SetButtonState()
        {
            // Re-queries the state so it can be called on its own. It hides all variants, then
            // shows only the first one whose State matches; with no match every variant stays
            // hidden.
            _boostState = MonoService<BoostsAssistant>.Instance.GetBoostState(this.BoostType, Board.Active.Level.Character);

            foreach (BoosterVariant boosterVariant in this.BoosterVariants)
            {
                boosterVariant.GameObject.SetActive(false);
            }

            foreach (BoosterVariant boosterVariant in this.BoosterVariants)
            {
                if (boosterVariant.State == this._boostState)
                {
                    boosterVariant.GameObject.SetActive(true);
                    break;
                }
            }
        }

        public void SetAmountCounters()
        {
            // Locked boosts keep whatever counters they already show.
            if (_boostState == BoostState.Locked)
            {
                return;
            }

            _amount = BoostsAssistant.GetBoostAmount(this.BoostType, Board.Active.Level.Character);

            // With zero boosts the add-boost box replaces the counters; any positive amount hides
            // the box and shows the number on every counter.
            if (_amount == 0)
            {
                BxAddBoost.SetActive(true);

                foreach (TMPro.TextMeshProUGUI ammountCounter in AmmountCounters)
                {
                    ammountCounter.gameObject.SetActive(false);
                    ammountCounter.text = _amount.ToString();
                }
            }
            else
            {
                BxAddBoost.SetActive(false);

                foreach (TMPro.TextMeshProUGUI ammountCounter in AmmountCounters)
                {
                    ammountCounter.gameObject.SetActive(true);
                    ammountCounter.text = _amount.ToString();
                }
            }
        }

        public void SetBoostColorIcon()
        {
            bool cresult = false;

            if (Board.Active && Board.Active.Data)
            {
                string path = string.Empty;
                // Builds the Resources path from the boost name plus the level character, e.g.
                // Megafood gives "UI/IconBoostMegafood" followed by the character; other boost
                // types leave only the "UI/" prefix.
                switch (BoostType)
                {
                    case Boost.DoubleSuperFood:
                        path = "IconBoostDoubleSuperfood" + Board.Active.Level.Character;
                        break;
                    case Boost.Megafood:
                        path = "IconBoostMegafood" + Board.Active.Level.Character;
                        break;
                    case Boost.ShootingStar:
                        path = "IconBoostShootingStar" + Board.Active.Level.Character;
                        break;
                    default:
                        break;
                }
                
                _currentSprite = null;
                _currentSprite = Resources.Load<Sprite>("UI/" + path);

                if (_currentSprite != null)
                {
                    foreach (var image in this.BoostColorIcons)
                    {
                        if (image)
                        {
                            image.sprite = _currentSprite;
                        }
                    }
                    
                    cresult = true;
                }
            }

            // If the board is inactive or no sprite loaded, the error is logged and every assigned
            // icon is cleared.
            if(cresult == false)
            {
                Log.Error("Can't find the boost icon variance. Or called on innactive  Board " + (Board.Active == null));

                foreach (var image in this.BoostColorIcons)
                {
                    if (image)
                    {
                        image.sprite = null;
                    }
                }
            }
        }

        #endregion

        #region Animation
        public void OnClick()
        {
            // Drops the click before interaction is enabled or while the deadline from an earlier
            // click is still ahead.
            if (!_allowInteraction || _buttonTimeout > Time.realtimeSinceStartup)
            {
                return;
            }

            _buttonTimeout = Time.realtimeSinceStartup + ButtonTimeout;

            _boostState = MonoService<BoostsAssistant>.Instance.GetBoostState(BoostType, Board.Active.Level.Character);
            switch (_boostState)
            {
                // Active: deselects the boost in BoostsAssistant and plays the empty-press
                // animation.
                case BoostState.Active:             
                    _isBoostUIAnimating = true;
                    MonoService<BoostsAssistant>.Instance.GetBaseBoost(BoostType).IsSelected = false;
                    _animator.SetInteger("State", 0);
                    _animator.SetTrigger("EmptyPressed");                    
                    SetButtonState();
                    break;
                // InInventory: selects the boost only when the stored amount is above zero; at
                // zero only the animating flag changes.
                case BoostState.InInventory:
                    _isBoostUIAnimating = true;
                    _amount = BoostsAssistant.GetBoostAmount(BoostType, Board.Active.Level.Character);
                    if (_amount > 0)
                    {
                        MonoService<BoostsAssistant>.Instance.GetBaseBoost(BoostType).IsSelected = true;
                        _animator.SetInteger("State", 1);
                        _animator.SetTrigger("ActivePressed");
                        SetButtonState();
                    }

                    break;
                // Empty: the static Shop fields are set before ShowPage because BoostShopPopup
                // copies them in its OnEnable. The sprite is whatever the first color icon
                // currently holds.
                case BoostState.Empty:
                    _isBoostUIAnimating = true;
                    _animator.SetTrigger("EmptyPressed");
                    ShopBoostType = BoostType;
                    ShopBoostCharacter = Board.Active.Level.Character;
                    ShopBoostSprite = BoostColorIcons[0].sprite;
                    MonoService<UIAssistant>.Instance.ShowPage("BoostShopPopup");                   
                    break;
                case BoostState.Locked:                   
                    break;
            }

            // Broadcast after every click that passed the gates, Locked ones included.
            SharedCore.Messenger.Broadcast("BoostPressed");
        }

        /// <summary>
        /// Static hand-off to BoostShopPopup; each click on an empty boost overwrites it.
        /// </summary>
        public static Boost ShopBoostType;
        public static TBCharacter.ECharacter ShopBoostCharacter;
        public static Sprite ShopBoostSprite;

        /// <summary>
        /// Clears the animating flag and the click deadline, so the next click is accepted at once.
        /// </summary>
        public void OnClickAnimationFinished()
        {
            _isBoostUIAnimating = false;
            _buttonTimeout = 0;
        }
        #endregion
    }
}
