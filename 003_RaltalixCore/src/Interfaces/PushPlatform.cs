/*
 * Push notification platforms; explicit numbers keep each value fixed if members are reordered.
 */
namespace Raltalix.Core.Interfaces;

public enum PushPlatform { Android = 0, iOS = 1 }
