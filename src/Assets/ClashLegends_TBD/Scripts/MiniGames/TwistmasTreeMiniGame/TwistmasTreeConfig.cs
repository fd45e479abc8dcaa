/*
 * Asset holding an array of reward amounts and a launch power range, 7500 to 9500 by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TwistmasTreeConfig", menuName = "MiniGames/TwistmasTree/Config")]
public class TwistmasTreeConfig : ScriptableObject
{
	[Header("")]
	[SerializeField] public int[] roxRewards;

	[Header("launcher parameters")]
	[SerializeField] public float minPower = 7500f;
	[SerializeField] public float maxPower = 9500f;
}
