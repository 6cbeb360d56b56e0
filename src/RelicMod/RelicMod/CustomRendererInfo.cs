/*
 * Pairs a named child object with a material and a flag that tells whether overlays are skipped
 * for it.
 */
using UnityEngine;

internal class CustomRendererInfo
{
	internal string childName;
	internal Material material;

	internal bool ignoreOverlays;
}
