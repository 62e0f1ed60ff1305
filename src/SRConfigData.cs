/// <summary>
/// Callback for an SRConfigData property change, given the sender and the property's name.
/// </summary>
public delegate void SRConfigPropertyChanged(object sender, string propertyName);
