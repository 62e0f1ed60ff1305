/*
 * A panel that can be shown with any number of untyped arguments.
 */
using UnityEngine;

internal interface ICpanelParametric
{
	void ShowScreen(params object[] input);
}
