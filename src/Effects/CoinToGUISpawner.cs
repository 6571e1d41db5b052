/*
 * Spawns flying coins (or diamonds) while its object is active: every spawnInterval seconds one
 * copy of the prefab appears at the spawner and is parented under the target parent, so it flies
 * over the rest of the interface. Each copy removes itself after coinLifetime seconds, the time its
 * own fly track takes to reach the currency counter.
 */
using UnityEngine;

namespace TCG.Effects
{
    public class CoinToGUISpawner : MonoBehaviour
    {
        [SerializeField] private GameObject coinPrefab;
        [SerializeField] private RectTransform targetParent;
        [SerializeField] private float spawnInterval = 0.05f;
        [SerializeField] private float coinLifetime = 1f;

        private float _timeUntilNextSpawn;

        public void SetTargetParent(RectTransform parent)
        {
            targetParent = parent;
        }

        private void OnEnable()
        {
            _timeUntilNextSpawn = 0f;
        }

        private void Update()
        {
            _timeUntilNextSpawn -= Time.deltaTime;
            while (_timeUntilNextSpawn <= 0f)
            {
                Spawn();
                _timeUntilNextSpawn += spawnInterval > 0f ? spawnInterval : float.MaxValue;
            }
        }

        private void Spawn()
        {
            if (coinPrefab == null)
            {
                return;
            }

            var coin = Instantiate(coinPrefab);
            coin.transform.SetParent(targetParent != null ? targetParent : transform, false);
            coin.transform.position = transform.position;
            Destroy(coin, coinLifetime);
        }
    }
}
