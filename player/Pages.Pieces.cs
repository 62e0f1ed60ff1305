// The pieces' part of the UI: the superfood meter on the field's HUD.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static partial void PiecesPages()
	{
		var field = ui.pages.First(p => p.name == "Field").panels[0].transform;
		Meter(field);
		// Where the moves left show: the character's last zaps start there.
		Make.Obj("Moves", field, typeof(MovesCounterLocator));
	}

	/// <summary>
	/// The superfood meter: its fill, a filled and an unfilled icon per character (the filled one is where the zap starts),
	/// and its animator, whose "full" animation tells it to zap. The boost assistant plays the boosts' intros on it.
	/// </summary>
	static void Meter(Transform field)
	{
		var meter = Make.Obj("SuperfoodMeter", field, typeof(Animator));
		var creator = Make.Add<SuperfoodCreator>(meter);
		creator.MeterFillImage = Make.Obj("Fill", meter.transform, typeof(Image)).GetComponent<Image>();
		creator.CharacterIcons = Enum.GetValues(typeof(TBCharacter.ECharacter)).Cast<TBCharacter.ECharacter>().Skip(1)
			.Select(id => new SuperfoodCreator.CharacterIconAssociation
			{
				Character = id, UnfilledIcon = Make.Obj(id + "Unfilled", meter.transform), FilledIcon = Make.Obj(id + "Filled", meter.transform),
			}).ToArray();
		meter.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("SuperfoodMeterFull", AnimatorControllerParameterType.Trigger).AddParameter("InResetState", AnimatorControllerParameterType.Bool)
			.AddState("Idle", loop: true).AddState("Full", Prefabs.Clip("Full", 0.3f, "SetReadyForZap"))
			.AddTransition(null, "Full", "SuperfoodMeterFull").AddTransition("Full", "Idle");
		// The scene's reference from the boost assistant (in the core prefab, made first) to the meter.
		MonoService<Boosts.BoostsAssistant>.Instance.SuperfoodMeterCreator = creator;
	}
}
