/*
 * Option enums for quality, color mode and its label, screen corner and texture size.
 */
using UnityEngine;

namespace mset {
  public enum Quality { ultra, high, medium, low, custom, }
  public enum ColorMode { RGB8, RGBM8, RGBE8, }
  public enum Corner { TopLeft, TopRight, BottomLeft, BottomRight, }
  public enum ColorModeLabel { LDR, HDR, }
  /// <summary>
  /// Each value is the base-2 exponent of the size in its name, so _256 = 8 because 2^8 = 256.
  /// </summary>
  public enum TexSize {
    _16 = 4, _32 = 5, _64 = 6, _128 = 7, _256 = 8, _512 = 9, _1024 = 10,
  }

}
