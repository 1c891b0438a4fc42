/// <summary>
/// Callback type receiving the rift, its crosser, and both dimensions.
/// </summary>
public delegate void RiftCrossedHandler(Rift rift, RiftCrosser crosser, Dimension startDimension, Dimension targetDimension);
