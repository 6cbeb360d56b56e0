/*
 * Holds the settings for one character body as plain fields with starting values, such as 100
 * health, 7 move speed, 12 damage, one jump and a grey body colour; nothing in the class reads or
 * applies them, so whatever builds the body has to copy them out.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Networking;

internal class BodyInfo
{
	internal string bodyName = "";
	internal string bodyNameToken = "";
	internal string subtitleNameToken = "";
	internal Texture characterPortrait = null;
	internal GameObject crosshair = null;
	internal GameObject podPrefab = null;

	/// <summary>
	/// Most stats pair a base value with a Growth value; only health has a nonzero growth by
	/// default (2).
	/// </summary>
	internal float maxHealth = 100f;
	internal float healthGrowth = 2f;
	internal float healthRegen = 0f;

	internal float shield = 0f;
	internal float shieldGrowth = 0f;

	internal float moveSpeed = 7f;
	internal float moveSpeedGrowth = 0f;
	internal float acceleration = 80f;

	internal float jumpPower = 15f;
	internal float jumpPowerGrowth = 0f;

	internal float damage = 12f;
	internal float attackSpeed = 1f;
	internal float attackSpeedGrowth = 0f;

	internal float armor = 0f;
	internal float armorGrowth = 0f;

	internal float crit = 1f;
	internal float critGrowth = 0f;

	internal int jumpCount = 1;

	internal Color bodyColor = Color.grey;
}
