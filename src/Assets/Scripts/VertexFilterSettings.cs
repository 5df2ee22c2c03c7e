/*
 * Holds an editable HSV box and an HSV adjustment as an asset. Matches tests whether a colour lies
 * inside the inclusive min/max range on all three channels. ApplyHSV and ApplyModifier both scale
 * each channel by its Mul and then add its Add; ApplyModifier also converts the result to RGB.
 */
using UnityEngine;

[CreateAssetMenu(fileName="VertexFilterSettings")]
public class VertexFilterSettings : ScriptableObject {
  public float hueAdd;
  public float satAdd;
  public float valAdd;
  
  [Header("Input Values")]
  [Range(0,1)] public float hueMin = 0.145f;
  [Range(0,1)] public float hueMax = 0.249f;
  [Range(0,1)] public float satMin = 0.6999999f;
  [Range(0,1)] public float satMax = 1.0f;
  [Range(0,1)] public float valMin = 0.1725f;
  [Range(0,1)] public float valMax = 0.718f;
  
  [Header("Output Values")]
  public float hueMul = 1;
  public float satMul = 1;
  public float valMul = 1;

  /// <summary>
  /// Every bound is inclusive. With the defaults, a hue of exactly 0.145 passes, and a saturation
  /// of 0.69 fails the satMin test.
  /// </summary>
  public bool Matches(float hue, float sat, float val) {
    return hue >= hueMin && hue <= hueMax &&
      sat >= satMin && sat <= satMax &&
      val >= valMin && val <= valMax;
  }
  
  public void ApplyHSV(ref float hue, ref float sat, ref float val) {
    // Repeat wraps hue into [0,1): 0.9*1 + 0.2 = 1.1 becomes 0.1. Saturation and value are not
    // clamped here.
    hue = Mathf.Repeat(hue*hueMul + hueAdd, 1);
    sat = sat*satMul + satAdd;
    val = val*valMul + valAdd;
  }
  
  public Color ApplyModifier(float hue, float sat, float val) {
    return Color.HSVToRGB(
      Mathf.Repeat(hue*hueMul + hueAdd, 1),
      sat*satMul + satAdd,
      val*valMul + valAdd);
  }
}
