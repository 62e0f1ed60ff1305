/*
 * Holds only the default value passed to its constructor.
 */
using UnityEngine;

public class TestableValue<T> {
  public TestableValue(string path, T defaultValue) {
    _defaultValue = defaultValue;
  }

  #region Private Variables
  
  private T _defaultValue;
  
  #endregion
}
