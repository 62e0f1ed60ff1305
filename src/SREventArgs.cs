/*
 * Callback signature for reporting that a named property changed on a sender.
 */
using System;

public delegate void SREventsPropertyChanged(object sender, String propertyName);
