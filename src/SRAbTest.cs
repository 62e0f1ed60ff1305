/// <summary>
/// Callback for an SRAbTest property change, given the sender and the property's name.
/// </summary>
public delegate void SRAbTestPropertyChanged(object sender, string propertyName);
