/*
 * Keeps one lazily created pool of floating bonus-text objects built from the "EnemyDeathBonus"
 * resource and parented under one root object. Reused objects are reset from a prototype's
 * EnemyDeathBonusText. Get rebuilds the root and pool when the pool yields null.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace Assets.Scripts.Units
{
		internal class EnemyDeathBonusPool
		{
				private static EnemyDeathBonusPool _instance;
				private GameObject _poolRoot;
				private Pool<GameObject> _pool;

				private EnemyDeathBonusPool()
				{
						InitPool();
				}

				private void InitPool()
				{
						// InitPool can run again from Get, so any older root is destroyed before a
						// new one replaces it.
						if (_poolRoot != null) {
								Object.Destroy(_poolRoot);
						}
						_poolRoot = new GameObject("EnemyDeathBonusPool");
						_pool = new Pool<GameObject>(16, () => {
								var newObj = Object.Instantiate(Resources.Load("EnemyDeathBonus")) as GameObject;
								if (newObj != null) {
										newObj.SetActive(false);
										newObj.transform.parent = _poolRoot.transform;
								}
								return newObj;
						}, (proto, clean) => {
								clean.SetActive(false);
								var newBonus = clean.GetComponent<EnemyDeathBonusText>();
								newBonus.Clean(proto.GetComponent<EnemyDeathBonusText>());
						}, Object.Destroy, false);
				}

				internal static EnemyDeathBonusPool Instance
				{
						get {
								if (_instance == null) {
										_instance = new EnemyDeathBonusPool();
								}
								return _instance;
						}
				}

				internal GameObject Get()
				{
						var obj = _pool.Get();
						// On a null result the pool is cleaned, the root is rebuilt if Unity
						// reports it destroyed, and Get is tried once more, which can still return
						// null.
						if (obj == null) {
								_pool.Clean();
								if (_poolRoot == null) {
										InitPool();
								}
								obj = _pool.Get();
						}
						return obj;
				}
				internal void Return(GameObject obj)
				{
						if (_instance == null) {
								return;
						}
						_pool.Return(obj);
				}
		}
}
