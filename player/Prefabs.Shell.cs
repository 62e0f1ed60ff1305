// The shell's part of the prefabs: the AudioAssistant's music tracks and sounds (blank clips under the names the code
// plays), the dev-tunable settings, and the score bubbles that go back to their pool.
using UnityEngine;

static partial class Prefabs
{
	/// <summary>The sounds the code plays by name.</summary>
	static readonly string[] Sounds =
	{
		"Beam", "BlockCrush", "BlockHit", "Buy", "ChipCrush", "ChipHit", "NoMoreMoves", "SugarCrush", "SwapBack",
		"TargetIsReached", "TimeWarrning", "YouLose", "YouWin", "brecky_bomb_grab", "brecky_bomb_impact", "brecky_bomb_launch",
		"button_press", "button_press_large", "cannonball_launch", "cannonball_impact", "cannonball_impact_large",
		"cascade_match", "drop_collect", "drop_combine", "m4_create", "m5_create", "mtl_create", "m4_m4_mix", "m4_mtl_mix",
		"multiplier_crush", "piece_fall", "rudy_flyby_target_a", "rudy_flyby_target_b", "sfx_cascade_pop",
		"sfx_fritz_shock_big_bolt", "sfx_fritz_shock_bolt", "sfx_fritz_shock_clear", "sfx_grgmeg_hilight",
		"sfx_grgmeg_jump_from", "sfx_grgmeg_l_clear", "sfx_grgmeg_l_shake", "sfx_hmc_vault_hit_dial", "sfx_hmc_vault_hit_hmc",
		"sfx_hmc_vault_open_full_2", "sfx_jam_cannon_activate", "sfx_jam_cannon_destroy", "sfx_jam_cannon_fire",
		"sfx_jam_cannon_rotate", "sfx_lucky_draw_chest_open", "sfx_map_avatar_walk_left", "sfx_map_avatar_walk_right",
		"sfx_map_zoom_in", "sfx_map_zoom_out", "sfx_multiplier_activate", "sfx_star_meter_stars_earn", "sfx_sting_end_game",
		"sfx_superfood_chew", "sfx_superfood_meter_filled", "superfood_activate", "superfood_mix",
	};

	static partial void CoreShell(Transform core)
	{
		var audio = core.Find("AudioAssistant").GetComponent<AudioAssistant>();
		// The first AudioSource plays the music, over and over.
		audio.GetComponents<AudioSource>()[0].loop = true;
		foreach (var track in new[] { audio.mapTrackName, audio.gamePlayTrackName })
			audio.tracks.Add(new AudioAssistant.MusicTrack { name = track, track = new AudioClip(track, 60) });
		foreach (var sound in Sounds)
			audio.sounds.Add(new AudioAssistant.Sound { name = sound, clips = { new AudioClip(sound) } });
		// The dev-tunable settings: it wakes after the data assistant whose settings text it reads.
		Make.Obj("ConfigManager", core, typeof(ConfigManager));
	}

	/// <summary>A score bubble: the end of its one-second animation recycles it (AnimationEvents.DestroySelf), and a
	/// recycled bubble's animation starts over.</summary>
	static GameObject Bubble(string name)
	{
		var bubble = Make.Prefab(name, typeof(ScoreBubble), typeof(Animator), typeof(SharedCore.AnimationEvents));
		var clip = new AnimationClip("Bubble", 1f);
		clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "DestroySelf" });
		bubble.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController().AddState("Bubble", clip);
		bubble.GetComponent<SharedCore.AnimationEvents>().recycleAnimation = "Bubble";
		return bubble;
	}
}
