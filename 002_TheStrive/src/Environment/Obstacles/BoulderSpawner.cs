/*
 * Spawns boulder prefabs under itself at a random interval between the min and max times, sizes
 * each with boulderScale, gives its Rigidbody2D the start velocity and destroys it when its
 * TriggerEventRelay reports a trigger exit.
 */
using TheStrive.Helper.Collision;
using UnityEngine;

namespace TheStrive.Environment.Obstacles
{
    public class BoulderSpawner : MonoBehaviour
    {
        [Header("Settings")] [SerializeField] private GameObject boulderPrefab;
        [SerializeField] private Transform boulderSpawnLocation;
        [SerializeField] private Vector2 boulderSpawnVelocity;
        [SerializeField] private Vector2 boulderScale;
        [SerializeField] private float minimumTimeBetweenSpawns = 1f;
        [SerializeField] private float maximumTimeBetweenSpawns = 2f;

        private float _timeUntilNextSpawn;

        /// <summary>
        /// Same clamping as the arrow spawner: min at least 0.01 s and max not below min, so
        /// Random.Range always gets an ordered range.
        /// </summary>
        private void OnValidate()
        {
            if (minimumTimeBetweenSpawns <= 0f)
            {
                minimumTimeBetweenSpawns = 0.01f;
            }

            if (maximumTimeBetweenSpawns < minimumTimeBetweenSpawns)
            {
                maximumTimeBetweenSpawns = minimumTimeBetweenSpawns;
            }
        }

        private void Awake()
        {
            ResetSpawnTimer();
        }

        private void FixedUpdate()
        {
            _timeUntilNextSpawn -= Time.fixedDeltaTime;

            if (_timeUntilNextSpawn <= 0f)
            {
                SpawnBoulder();
                ResetSpawnTimer();
            }
        }

        private void ResetSpawnTimer()
        {
            _timeUntilNextSpawn = Random.Range(minimumTimeBetweenSpawns, maximumTimeBetweenSpawns);
        }

        private void SpawnBoulder()
        {
            GameObject currentBoulder = Instantiate(boulderPrefab, 
                boulderSpawnLocation.transform.position, 
                Quaternion.identity, 
                transform);

            // The Vector2 converts to a Vector3 with z of 0; left at its default of (0, 0) the
            // boulder would have no size.
            currentBoulder.transform.localScale = boulderScale;
            
            currentBoulder.GetComponent<TriggerEventRelay>().triggerExit
                .AddListener(RemoveBoulderCallback);
            
            // Only the starting velocity is set; from here the physics engine moves the boulder.
            currentBoulder.GetComponent<Rigidbody2D>().velocity = boulderSpawnVelocity;
        }

        /// <summary>
        /// Any collider leaving the boulder's trigger removes it.
        /// </summary>
        private void RemoveBoulderCallback(TriggerEventRelay triggerRelay, Collider2D colliderExited)
        {
            RemoveBoulder(triggerRelay.gameObject);
        }

        private void RemoveBoulder(GameObject boulderToRemove)
        {
            Destroy(boulderToRemove);
        }
    }
}
