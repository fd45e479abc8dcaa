/*
 * Names four camera turns: level, half a turn, and a quarter turn either way.
 */
using UnityEngine;

namespace PaintCraft.Controllers
{
	public enum CameraOrientation
	{
		Horizontal,
		Horizontal180,
		Vertical90,
		VerticalMinus90
	}
}
