/*
 * In Awake, fills a scroll list with one RunDetailsDisplay per saved ranking entry, in the order
 * RankingDataManager returns them. In Start, it animates the view from the top down to the entry
 * treated as the last run. User scrolling is off during the animation; it is restored and
 * scrollComplete is raised when the tween completes. Each row is tinted by run duration and given
 * four trait sprites chosen by enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using TheStrive.DataClasses;
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using TheStrive.SceneManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TheStrive.UI.Ranking {
    public class RankingMenuController : MonoBehaviour {
        [Header("Scroll Settings")]
        [FormerlySerializedAs("scrollDuration")]
        [SerializeField] private float                          scrollAnimationDuration = 2f;
        /// <summary>
        /// Sensitivity given back to the ScrollRect once the scroll animation completes.
        /// </summary>
        [SerializeField] private float                          scrollSensitivity       = 20f;
        [FormerlySerializedAs("scrollCurve")]
        [SerializeField] private AnimationCurve                 scrollAnimationCurve;
        [Header("Ranking Looks")]
        [SerializeField] private RunDetailsDisplay              runDetailsDisplayPrefab;
        [SerializeField] private RectTransform                  runDetailsDisplayContainer;
        [SerializeField] private ScrollRect                     runDetailsScrollRect;
        [SerializeField] [ColorUsage(true)] private Color failedRunTintColor;
        [SerializeField] [ColorUsage(true)] private Color successfulRunTintColor;
        /// <summary>
        /// Each trait sprite array is indexed by the trait's enum value, so values must be 0 or 1
        /// to fit the two slots.
        /// </summary>
        [SerializeField] private Sprite[]                       traitSpritesGender         = new Sprite[2];
        [SerializeField] private Sprite[]                       traitSpritesSkinColor      = new Sprite[2];
        [SerializeField] private Sprite[]                       traitSpritesSexuality      = new Sprite[2];
        [SerializeField] private Sprite[]                       traitSpritesImmigration    = new Sprite[2]; 
        [Header("Other")]
        [SerializeField] private int                            nextSceneBuildIndex;
        /// <summary>
        /// Same list and order as the created rows, used to work out the scroll position.
        /// </summary>
        private List<RunDetails>                                _displayedRunDetails;
        
        public UnityEvent scrollComplete;
        
        private void Awake() {
            InitRunDetailsDisplay(RankingDataManager.ReadAllEntriesSorted());
        }

        private void Start() {
            ScrollToLastRun();
        }

        [ContextMenu("Runtime: ScrollToLastRun")]
        private void ScrollToLastRun() {
            runDetailsScrollRect.scrollSensitivity = 0f;
            // Min uses RunDetails' own ordering; the entry that compares lowest is the one
            // scrolled to.
            var lastRun    = _displayedRunDetails.Min();
            int lastRunIndex = _displayedRunDetails.IndexOf(lastRun);
            
            // Normalized position of that row's centre, where 1 is the top: index 2 of 10 rows
            // gives 1 - 2.5/10 = 0.75.
            var scrollTarget = 1 - (lastRunIndex + 0.5f) / _displayedRunDetails.Count;
            
            // Starts at the top, so the tween always scrolls down from the first entry.
            runDetailsScrollRect.verticalNormalizedPosition = 1f;
            DOTween.To(() => runDetailsScrollRect.verticalNormalizedPosition, (x)=>runDetailsScrollRect.verticalNormalizedPosition = x, scrollTarget, scrollAnimationDuration).SetEase(scrollAnimationCurve).onComplete += OnScrollAnimationCompleteHandler;
        }

        private void OnScrollAnimationCompleteHandler() {
            scrollComplete?.Invoke();
            runDetailsScrollRect.scrollSensitivity = scrollSensitivity;
        }

        private void InitRunDetailsDisplay(List<RunDetails> runDetails) {
            _displayedRunDetails = runDetails;
            foreach (var runDetail in runDetails) {
               CreateRunDetailsDisplayItem(runDetail);
            }
        }

        private void CreateRunDetailsDisplayItem(RunDetails runDetails) {
            var cachedDisplayItem = Instantiate(runDetailsDisplayPrefab, runDetailsDisplayContainer);
            // Runs of 360 seconds or more get the failed tint; sprites are passed in gender, skin
            // colour, sexuality and immigration order to match RunDetailsDisplay's images.
            cachedDisplayItem.Initialize(runDetails, runDetails._runDuration >= 360f?failedRunTintColor:successfulRunTintColor, new [] {traitSpritesGender[(int)runDetails._characterTraits.gender], traitSpritesSkinColor[(int)runDetails._characterTraits.skinColor], traitSpritesSexuality[(int)runDetails._characterTraits.sexuality], traitSpritesImmigration[(int)runDetails._characterTraits.immigrationBackground]});
        }

        public void TransitionToNextScene() {
            SceneManager.Instance.LoadScene(nextSceneBuildIndex);
        }

        [ContextMenu("GenerateTestEntries")]
        private void GenerateTestEntries() {
            List<RunDetails> testEntries = new List<RunDetails>();
            // Durations run from 0 to 999 seconds, and Random.Range(0,2) with ints yields only 0
            // or 1, matching the two-slot sprite arrays.
            for (int i = 0; i < 1000; i++) {
                testEntries.Add(new RunDetails($"Entry {i:0000}", i, new Traits{gender = (EGender)Random.Range(0,2), skinColor = (ESkinColor)Random.Range(0,2), sexuality = (ESexuality) Random.Range(0,2), immigrationBackground = (EImmigrationBackground)Random.Range(0,2)}, DateTime.Now));
            }
            
            // The generated list is handed to SaveAllEntries.
            RankingDataManager.SaveAllEntries(testEntries);
        }

        [ContextMenu("Show file path")]
        private void ShowFilePath() {
            Debug.Log("file path is: " + RankingDataManager.FullFilePath);
        }
    }
}
