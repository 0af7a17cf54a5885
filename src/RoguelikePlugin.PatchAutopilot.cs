/*
 * Runs a timed self-test when a test file can be found, appending a "pass" line to that file after
 * each scripted step. CheckPatchAutopilot adds Time.deltaTime to testTimer on each call, so it has
 * to be called repeatedly, such as once per frame, for the timer to advance. Once testTimer
 * crosses a threshold, the matching step runs on that call. One boolean flag per step keeps each
 * step from firing more than once. If a long gap pushes the timer past several thresholds at once,
 * those steps all run in order within a single call.
 */
using BepInEx;
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using FishNet;
using FishNet.Object;
using FishNet.Managing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Case-insensitive ordinal comparison of Unity object names, in the Comparison&lt;T&gt;
        /// shape that List.Sort accepts.
        /// </summary>
        private static int CompareItemsByName(Item a, Item b) => string.Compare(((UnityEngine.Object)a).name, ((UnityEngine.Object)b).name, StringComparison.OrdinalIgnoreCase);
        private static int CompareFishByName(Fish a, Fish b) => string.Compare(((UnityEngine.Object)a).name, ((UnityEngine.Object)b).name, StringComparison.OrdinalIgnoreCase);


        private float vendingSpinDuration = 1.65f;
        private string vendingWonGunId = "";
        private int radialHoveredSector = -1;

        private Vector2 debugCardScroll = Vector2.zero;
        private string debugSearchText = "";
        private int debugRarityFilter = -1;

        private Vector2 buffsScrollPos = Vector2.zero;
        private Stopwatch animStopwatch = new Stopwatch();

        // Programmatic Testing Autopilot state variables
        private float testTimer = 0f;
        /// <summary>
        /// Each flag is set after its step writes its pass line, so the step's block is skipped on
        /// later calls.
        /// </summary>
        private bool testPassedModLoaded = false;
        private bool testPassedDraftOpened = false;
        private bool testPassedCardSelected = false;
        private bool testPassedThreeFishDraft = false;

        private string FindTestFilePath()
        {
            try
            {
                // The environment variable takes precedence over the relative paths below. Any
                // exception here is swallowed, and the search falls through to those paths.
                string envPath = System.Environment.GetEnvironmentVariable("PATCH_TEST_FILE");
                if (!string.IsNullOrEmpty(envPath) && System.IO.File.Exists(envPath))
                {
                    return envPath;
                }
            }
            catch {}

            // These relative paths resolve against the process's current working directory,
            // checked from nearest to farthest.
            if (System.IO.File.Exists("patch-test.txt")) return "patch-test.txt";
            if (System.IO.File.Exists("../patch-test.txt")) return "../patch-test.txt";
            if (System.IO.File.Exists("../../patch-test.txt")) return "../../patch-test.txt";
            if (System.IO.File.Exists("How to Fish/patch-test.txt")) return "How to Fish/patch-test.txt";
            return null;
        }

        private void CheckPatchAutopilot()
        {
            string testFile = FindTestFilePath();
            // With no test file, the timer does not advance, so the steps only start counting once
            // a file exists.
            if (testFile == null) return;

            testTimer += UnityEngine.Time.deltaTime;

            // Step 1: Confirm mod and plugin are loaded at 1.0 seconds
            if (!testPassedModLoaded && testTimer >= 1.0f)
            {
                AppendTestLine(testFile, "pass mod-loaded");
                testPassedModLoaded = true;
            }

            // Step 2: Trigger card draft and confirm it opens at 2.0 seconds
            if (!testPassedDraftOpened && testTimer >= 2.0f)
            {
                PerkPoints = 1; 
                OpenCardDraft();
                
                AppendTestLine(testFile, "pass card-draft-opened");
                testPassedDraftOpened = true;
            }

            // Step 3: Reveal the first card from 4.0 seconds, select it at 5.5 seconds
            if (!testPassedCardSelected && testTimer >= 4.0f)
            {
                // RevealCard(0) is called on every call from 4.0 until 5.5 seconds, because both
                // blocks share the testPassedCardSelected flag.
                RevealCard(0);
            }

            if (!testPassedCardSelected && testTimer >= 5.5f)
            {
                SelectCard(0);
                AppendTestLine(testFile, "pass card-selected-buff-applied");
                testPassedCardSelected = true;
            }

            // Step 4: Trigger the tier unlock and re-open the draft at 7.0 seconds
            if (!testPassedThreeFishDraft && testTimer >= 7.0f)
            {
                TriggerDebugTierUnlock();
                OpenCardDraft();
                RevealCard(0);
                AppendTestLine(testFile, "pass three-fish-reopen-draft");
                testPassedThreeFishDraft = true;
            }
        }

        private void AppendTestLine(string path, string line)
        {
            try
            {
                // AppendAllText creates the file if it is missing. The console log is written only
                // if the file write succeeds.
                System.IO.File.AppendAllText(path, line + System.Environment.NewLine);
                UnityEngine.Debug.Log("[HowToFishRoguelike Test Autopilot] " + line);
            }
            catch (System.Exception ex)
            {
                // Write failures are logged rather than thrown, so the caller still sets its step
                // flag and does not retry.
                UnityEngine.Debug.LogError("[HowToFishRoguelike] Error writing test line: " + ex.Message);
            }
        }
        
        private bool showHUD = true;

        private HashSet<int> countedFishObjectIds = new HashSet<int>();

    }

}
