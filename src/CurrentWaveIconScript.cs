/*
 * Hides this wave icon when an enemy of its type from the same sub-wave enters its trigger; the
 * sub-wave time comes from SetSubWaveStartTime.
 */
using UnityEngine;

public class CurrentWaveIconScript : MonoBehaviour 
{
	public EnemyType Type;
	public GameObject Arrow;
	
	float _time;
	public void SetSubWaveStartTime(float time)
	{
		_time = time;
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.GetComponent<EnemyUnit>() != null)
		{
			// The times are compared as exact floats.
			if(other.gameObject.GetComponent<EnemyUnit>().descriptor.type == Type && other.gameObject.GetComponent<EnemyUnit>().GetSubwaveStartTime() == _time)
			{
				gameObject.SetActive(false);
			}
		}	
	}
}
