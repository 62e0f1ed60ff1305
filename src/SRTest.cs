/// <summary>
/// This is a separate delegate type from SRAbTestPropertyChanged and SRConfigPropertyChanged, so
/// their handlers are not interchangeable.
/// </summary>
public delegate void SRTestPropertyChanged(object sender, string propertyName);
