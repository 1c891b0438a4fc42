using UnityEngine;

public class RiftCrosser : MonoBehaviour
{
	
	#region Fields

	[System.NonSerialized]
	public bool CanCross = true;

	#endregion


    #region Unity messages

    private void OnEnable()
    {
		// is null when referenced by latent emitter
		if ( Level.Instance != null )
		{
        	Level.Instance.RegisterRiftCrosser( this );
		}
    }

    private void OnDisable()
    {
		// is null when referenced by latent emitter
		if ( Level.Instance != null )
		{
        	Level.Instance.UnregisterRiftCrosser( this );
		}
    }
    
    #endregion
	
}
