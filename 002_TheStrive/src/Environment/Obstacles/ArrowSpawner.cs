/*
 * Spawns arrow prefabs under itself at a random interval, sends each flying through ArrowMover,
 * hands its RespawnTrigger the respawn information and destroys it when its TriggerEventRelay
 * reports a trigger exit. The prefab root must carry TriggerEventRelay and ArrowMover, and a child
 * must carry RespawnTrigger.
 */
using TheStrive.DataClasses;
using TheStrive.Helper.Collision;
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Environment.Obstacles
{
    public class ArrowSpawner : MonoBehaviour
    {
        [Header("Settings")] [SerializeField] private GameObject arrowPrefab;
        [SerializeField] private Transform arrowSpawnLocation;

        [SerializeField]
        [Tooltip("Where the arrow flies. will be calculated automatically if arrowAimTarget is assigned")]
        private Vector2 arrowFlightDirection;

        [SerializeField] private Transform arrowAimTarget;
        [SerializeField] private float arrowFlightSpeed = 5f;
        [SerializeField] private RespawnInformation respawnInformation;
        [SerializeField] private float minimumTimeBetweenSpawns = 1f;
        [SerializeField] private float maximumTimeBetweenSpawns = 2f;

        [SerializeField] private UnityEvent arrowSpawned;
        
        private float _timeUntilNextSpawn;

        /// <summary>
        /// Keeps the interval at least 0.01 s with max no less than min; the aim direction is
        /// recomputed only here in the editor, so a target that moves during play does not change
        /// it.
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

            if (arrowAimTarget)
            {
                arrowFlightDirection = arrowAimTarget.position - arrowSpawnLocation.position;
            }
        }

        private void Awake()
        {
            ResetSpawnTimer();
        }

        private void FixedUpdate()
        {
            _timeUntilNextSpawn -= Time.fixedDeltaTime;

            // At most one arrow per physics step, however far the timer has gone below zero.
            if (_timeUntilNextSpawn <= 0f)
            {
                SpawnArrow();
                ResetSpawnTimer();
            }
        }

        private void ResetSpawnTimer()
        {
            // A new interval is drawn after each spawn; with min 1 and max 2 an arrow comes every
            // 1 to 2 seconds.
            _timeUntilNextSpawn = Random.Range(minimumTimeBetweenSpawns, maximumTimeBetweenSpawns);
        }

        private void SpawnArrow()
        {
            GameObject currentArrow = Instantiate(arrowPrefab, 
                arrowSpawnLocation.transform.position, 
                Quaternion.identity, 
                transform);
            
            currentArrow.GetComponent<TriggerEventRelay>().triggerExit
                .AddListener(RemoveArrowCallback);
            
            currentArrow.GetComponent<ArrowMover>().StartMoving(arrowFlightDirection, arrowFlightSpeed);
            currentArrow.GetComponentInChildren<RespawnTrigger>().RespawnInformation = respawnInformation;
            
            arrowSpawned?.Invoke();
        }

        /// <summary>
        /// Fires on the first exit of any collider from the arrow's trigger; which collider is not
        /// checked.
        /// </summary>
        private void RemoveArrowCallback(TriggerEventRelay triggerRelay, Collider2D colliderExited)
        {
            RemoveArrow(triggerRelay.gameObject);
        }

        private void RemoveArrow(GameObject arrowToRemove)
        {
            Destroy(arrowToRemove);
        }
    }
}
