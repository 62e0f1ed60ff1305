/*
 * Keeps an object's primary and secondary chip view, and the primary and secondary chip color, as
 * observable values that child components can listen to. The private Initialize connects each view
 * observable so that a new view pushes its Color into the matching color observable. A flag makes
 * this wiring happen once, and every Initialize overload also unmutes all four observables. Awake
 * does the wiring and then ApplyDefaults, unless an Initialize overload already ran first.
 * Recycling mutes the observables instead of disconnecting listeners, and the next Initialize call
 * unmutes them.
 */
using UnityEngine;

using SharedCore;

// Used for Broadcasting the current Chip to objects wishing to be dynamically updated based on Chip Appearance
public class ChipColorBroadcaster : PooledComponentInterface
{
    public Chip defaultPrimaryView;
    public Chip defaultSecondaryView;
    public string SpriteLayer;
    public int SpriteSortingOffset;

    public ObservableValue<ChipViewComponent> primaryView = new ObservableValue<ChipViewComponent>();
    public ObservableValue<ChipViewComponent> secondaryView = new ObservableValue<ChipViewComponent>();

    public ObservableValue<ChipColor> primaryColor = new ObservableValue<ChipColor>();
    public ObservableValue<ChipColor> secondaryColor = new ObservableValue<ChipColor>();
    public ChipColor defaultPrimaryColor = ChipColor.Empty;
    public ChipColor defaultSecondaryColor = ChipColor.Empty;

    /// <summary>
    /// Set by the private Initialize and never cleared, so a recycled instance keeps its
    /// view-to-color connections and is never connected twice.
    /// </summary>
    bool _initialized = false;

    private void Initialize()
    {
        if (!_initialized)
        {
            _initialized = true;

            primaryView.Connect((ChipViewComponent view) =>
            {
                primaryColor.Value = view.Color;
            }, false);
            secondaryView.Connect((ChipViewComponent view) =>
            {
                secondaryColor.Value = view.Color;
            }, false);
        }

        // Runs on every call, not only the first, so a pooled instance muted by OnRecycle starts
        // broadcasting again when it is re-initialized.
        SetMute(false);
    }

    // Intended to override direct view instancing
    public void Initialize(ChipColor primary)
    {
        Initialize();
        primaryColor.Value = primary;
    }

    // Intended to override direct view instancing
    public void Initialize(ChipColor primary, ChipColor secondary)
    {
        Initialize();
        primaryColor.Value = primary;
        secondaryColor.Value = secondary;
    }

    // Ideal instancing of views
    public void Initialize(ChipViewComponent primary)
    {
        // One view feeds both slots, so listeners on the secondary side see the same chip as those
        // on the primary side.
        Initialize();
        primaryView.Value = primary;
        secondaryView.Value = primary;
    }

    // Ideal instancing of views
    public void Initialize(ChipViewComponent primary, ChipViewComponent secondary)
    {
        Initialize();
        primaryView.Value = primary;
        secondaryView.Value = secondary;
    }

    /// <summary>
    /// In each slot a default view wins over a default color, and a color equal to ChipColor.Empty
    /// counts as no default, so that slot is left unchanged. Setting a view also sets its color
    /// only through the connection made in Initialize, so this must run after Initialize.
    /// </summary>
    public void ApplyDefaults()
    {
        if (defaultPrimaryView)
        {
            primaryView.Value = defaultPrimaryView.View;
        }
        else if (defaultPrimaryColor != ChipColor.Empty)
        {
            primaryColor.Value = defaultPrimaryColor;
        }

        if (defaultSecondaryView)
        {
            secondaryView.Value = defaultSecondaryView.View;
        }
        else if (defaultSecondaryColor != ChipColor.Empty)
        {
            secondaryColor.Value = defaultSecondaryColor;
        }
    }

    void Awake()
    {
        // If an Initialize overload ran before Awake, the values it set are kept and the defaults
        // are not applied over them.
        if (_initialized)
        {
            return;
        }

        Initialize();
        ApplyDefaults();
    }

    // To prevent objects from dying here, pool behaviour is now in OnRecycle
    public void SetMute(bool muteValue)
    {
        this.primaryView.Mute = muteValue;
        this.secondaryView.Mute = muteValue;
        this.primaryColor.Mute = muteValue;
        this.secondaryColor.Mute = muteValue;
    }

    public override void OnRetrieve()
    {
        // nothing
    }

    public override void OnRecycle()
    {
        SetMute(true);
    }
}
