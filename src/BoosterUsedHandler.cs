/*
 * Delegate type for handlers that receive a used Booster.
 */
using UnityEngine;

public delegate void BoosterUsedHandler(Booster booster);
