/*
 * Keeps small pools of pre-instantiated, inactive effect objects and shows them on request.
 * LoadAll builds every pool and publishes the instance through Inst. Each Show method starts a
 * coroutine that borrows the first inactive object of its pool, activates it for a fixed time and
 * then deactivates it, which returns it to the pool. When every object in a pool is in use, the
 * request is dropped without any effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour
{
	/// <summary>
	/// One list per effect; an object counts as free exactly when it is inactive.
	/// </summary>
	private Dictionary<ID, List<GameObject>> effects_;

	private static EffectManager inst_;

	private enum ID
	{
		TOUCH = 1,
		OVER = 2,
		HAMMER_HIT = 3,
		WIND_TO_RIGHT = 4,
		WIND_TO_LEFT = 5,
	}

	//////////////////////////////////////////////////////////////////
	private List<GameObject> Load( string res, int count, int layer )
	{
		List<GameObject> effectList = new List<GameObject>();
		Object effect = Resources.Load( res );

		for ( int i = 0; i < count; ++i )
		{
			GameObject go = Instantiate( effect ) as GameObject;
			NGUITools.SetLayer( go, layer );
			go.transform.parent = transform;
			go.SetActive( false );
			effectList.Add( go );
		}

		return effectList;
	}

	/// <summary>
	/// Returns null for an unloaded id or when every copy is active, for example a fifth touch
	/// within 0.6 s of four others.
	/// </summary>
	private GameObject GetEffect( ID id )
	{
		if ( !effects_.ContainsKey( id ) )
			return null;
		
		foreach ( GameObject go in effects_[ id ] )
		{
			if ( go.activeSelf == false )
				return go;
		}
		return null;
	}

	public static EffectManager Inst
	{
		get { return inst_; }
	}

	/// <summary>
	/// Must run before any caller uses Inst, which stays null until then; touch effects go on the
	/// Effect3D layer and the rest on Default.
	/// </summary>
	public void LoadAll()
	{
		inst_ = this;
		int layer = LayerMask.NameToLayer( "Effect3D" );
		int layer2 = LayerMask.NameToLayer( "Default" );
		effects_ = new Dictionary<ID, List<GameObject>>{
			{ ID.TOUCH, Load( "Effect/Ef_Com_Touch_00", 4, layer ) },
			{ ID.OVER, Load( "Effect/Ef_Com_Over_00", 2, layer2 ) },
			{ ID.HAMMER_HIT, Load( "Effect/Ef_Item_Hammer_00", 2, layer2 ) },
			{ ID.WIND_TO_RIGHT, Load( "Effect/Ef_Seesaw_Wind_LR", 1, layer2 ) },
			{ ID.WIND_TO_LEFT, Load( "Effect/Ef_Seesaw_Wind_RL", 1, layer2 ) }
		};
	}

	public void ShowTouch( Vector3 pos )
	{
		StartCoroutine( Touch( pos ) );
	}

	public void ShowOver( Vector3 pos )
	{
		StartCoroutine( Over( pos ) );
	}

	public void ShowHammerHit( Vector3 pos )
	{
		StartCoroutine( HammerHit( pos ) );
	}

	public void ShowWind( bool isLeft )
	{
		StartCoroutine( Wind( isLeft ) );
	}

	IEnumerator Touch( Vector3 pos )
	{
		GameObject effect = GetEffect( ID.TOUCH );
		if( !effect )
			yield break;

		effect.SetActive( true );
		effect.transform.position = pos;
		yield return new WaitForSeconds( 0.6f );
		effect.SetActive( false );
	}

	IEnumerator Over( Vector3 pos )
	{
		GameObject effect = GetEffect( ID.OVER );
		if ( !effect )
			yield break;

		effect.SetActive( true );
		effect.transform.position = pos;
		yield return new WaitForSeconds( 0.6f );
		effect.SetActive( false );
	}

	IEnumerator HammerHit( Vector3 pos )
	{
		GameObject effect = GetEffect( ID.HAMMER_HIT );
		if ( !effect )
			yield break;

		effect.SetActive( true );
		effect.transform.position = pos;
		yield return new WaitForSeconds( 0.6f );
		effect.SetActive( false );
	}

	IEnumerator Wind( bool isLeft )
	{
		// isLeft picks the WIND_TO_RIGHT pool; the wind effect keeps its own position and runs
		// 0.75 s instead of 0.6 s.
		GameObject effect = isLeft ? GetEffect( ID.WIND_TO_RIGHT ) : GetEffect( ID.WIND_TO_LEFT );
		if ( !effect )
			yield break;

		effect.SetActive( true );
		yield return new WaitForSeconds( 0.75f );
		effect.SetActive( false );
	}
}
