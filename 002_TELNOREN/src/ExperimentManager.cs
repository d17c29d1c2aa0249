/*
 * Keeps an in-memory list of named experiments, each with a variant count, a default variant and a
 * currently assigned variant, and answers lookups by name. Setup reads the saved variant
 * assignments from PlayerPrefs and hands them, with the experiment definitions, to Load. Load
 * rebuilds the list and writes the assignments back. The lookups assert that Setup ran first, and
 * Teardown empties the list and clears that flag. An experiment not yet in the list can be
 * requested through a Profile, which reports back by callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExperimentManager
{
    public class Experiment
    {
        public string Name { get; set; }
        public int Variants { get; set; }
        public int DefaultVariant { get; set; }
        public int CurrentVariant { get; set; }
        public bool Dynamic { get; set; }
        public bool Active { get; set; }
    }

    public static readonly int NO_EXPERIMENT_EXISTS = -1;
    public static readonly string EXPERIMENT_DATA_PREFIX = "EV-";
    public static readonly string ServerExperimentController = "ExperimentController";


    public ExperimentManager ()
    {
    }


    /// <summary>
    /// With no saved entry, the variant data stays Json.Factory.Null. _isSetup is set before Load
    /// because Load asserts on it.
    /// </summary>
    public void Setup(Json.Value experimentData, string pathToSaveFile)
    {
        Json.Value currentExperimentVariantData = Json.Factory.Null;

        if (PlayerPrefs.HasKey(Files.experimentVariantDataSaveFile))
        {
            string persistentExperimentVariants = PlayerPrefs.GetString(Files.experimentVariantDataSaveFile);
            currentExperimentVariantData = Json.Parser.Parse(persistentExperimentVariants);
        }

        _isSetup = true;
        Load(experimentData, currentExperimentVariantData);
    }


    public void Teardown()
    {
        _experiments.Clear();
        _isSetup = false;
    }


    /// <summary>
    /// Definitions come from experimentData as an array. Then each key of currentVariantData either
    /// overrides an existing experiment's CurrentVariant or adds a dynamic one. Example:
    /// definitions [{ExperimentName:"A",Variants:3,DefaultVariant:0,Active:true}] with current
    /// {"A":2,"B":1} give A at variant 2 and a dynamic B with Variants -1 at variant 1.
    /// </summary>
    public void Load(Json.Value experimentData, Json.Value currentVariantData)
    {
        DebugUtils.Assert(_isSetup, "ExperimentManager Load being called before setup");

        _experiments.Clear();

        experimentData.ForeachArray(delegate(int i, Json.Value v)
            {
                Experiment experiment = new Experiment();
                experiment.Name = v["ExperimentName"].AsString;
                experiment.Variants = v["Variants"].AsInt;
                experiment.DefaultVariant = v["DefaultVariant"].AsInt;
                experiment.Active = v["Active"].AsBoolean;
                experiment.Dynamic = false;
                _experiments.Add(experiment);

                // will be overridden later if a variant has been rolled
                // for this experiment
                experiment.CurrentVariant = experiment.DefaultVariant;
            });

        currentVariantData.ForeachObject(delegate(string key, Json.Value v)
            {
                // Find returns the first entry with a matching name, so with duplicate definitions
                // only the first one is overridden.
                Experiment existingExperiment = _experiments.Find(
                        delegate(Experiment match)
                        {
                            return match.Name == key;
                        }
                    );

                if (existingExperiment != null)
                {
                    existingExperiment.CurrentVariant = v.AsInt;
                }
                else
                {
                    // create and add a dynamic experiment
                    existingExperiment = new Experiment();
                    existingExperiment.Name = key;
                    // Dynamic experiments have no known variant count, so
                    // GetNumVariantsForExperiment reports -1 for them, the same as for missing
                    // ones.
                    existingExperiment.Variants = NO_EXPERIMENT_EXISTS;
                    existingExperiment.DefaultVariant = 0;
                    existingExperiment.Active = true;
                    existingExperiment.Dynamic = true;
                    _experiments.Add(existingExperiment);

                    existingExperiment.CurrentVariant = v.AsInt;
                }
            }
        );

        // Saves the variant data exactly as it was passed in, not the merged list, so defaults
        // that were never overridden are not saved.
        PlayerPrefs.SetString(Files.experimentVariantDataSaveFile, Json.Writer.Write(currentVariantData, true, "    ", 1024));
    }

    public int GetNumExperiments ()
    {
        DebugUtils.Assert(_isSetup, "ExperimentManager GetNumExperiments being called before setup");

        return _experiments.Count;
    }

    /// <summary>
    /// Only active experiments match, and the first active match wins; an inactive or unknown name
    /// returns NO_EXPERIMENT_EXISTS.
    /// </summary>
    public int GetNumVariantsForExperiment(string name)
    {
        DebugUtils.Assert(_isSetup, "ExperimentManager GetNumVariantsForExperiment being called before setup");

        for (int i = 0; i < _experiments.Count; ++i)
        {
            Experiment experiment = _experiments[i];

            if (experiment.Active && experiment.Name.Equals(name))
            {
                return experiment.Variants;
            }
        }

        return NO_EXPERIMENT_EXISTS;
    }

    /// <summary>
    /// Writes every experiment, active or not, as "EV-" plus its name mapped to its current
    /// variant, e.g. "EV-A": 2. Unlike the lookups, it does not assert setup.
    /// </summary>
    public void WriteExperimentDataToJson(ref Json.Value v)
    {
        for (int i = 0; i < _experiments.Count; i++)
        {
            Experiment xpt = _experiments[i];
            v[EXPERIMENT_DATA_PREFIX + xpt.Name] = Json.Factory.CreateInt(xpt.CurrentVariant);
        }
    }

    public int GetCurrentVariantForExperiment(string name)
    {
        DebugUtils.Assert(_isSetup, "ExperimentManager GetCurrentVariantForExperiment being called before setup");

        for (int i = 0; i < _experiments.Count; ++i)
        {
            Experiment experiment = _experiments[i];

            if (experiment.Active && experiment.Name.Equals(name))
            {
                return experiment.CurrentVariant;
            }
        }

        return NO_EXPERIMENT_EXISTS;
    }

    /// <summary>
    /// The existence check ignores Active, so an existing inactive experiment is not created again
    /// and the callback receives -1. For a missing experiment, the lookup runs only when the
    /// profile invokes the success delegate, and it yields -1 unless an active entry of that name
    /// is in the list by then.
    /// </summary>
    public void RequestCurrentVariantForExperimentDynamic(Profile profile, string name, int variantCount, Action<int> callback)
    {
        DebugUtils.Assert(_isSetup, "ExperimentManager GetCurrentVariantForExperimentDynamic being called before setup");

        Action onExperimentExists = delegate()
            {
                //If the experiment already exists, we simply get the variant currently assigned and go with it
                int currentVariantForExperiment = GetCurrentVariantForExperiment(name);
                //Set the variant
                callback(currentVariantForExperiment);
            };

        //If the experiment does not exist, we need to create it first
        if (_experiments.Find(delegate(Experiment e) { return e.Name.Equals(name); }) == null)
        {
            profile.PerformCreateDynamicExperiment(name, variantCount, delegate(Json.Value obj) { onExperimentExists(); }, null);
        }
        else
        {
            //The experiment already exists, simply run.
            onExperimentExists();
        }
    }

#region private

    /// <summary>
    /// Set by Setup and cleared by Teardown; the asserts check it.
    /// </summary>
    bool _isSetup;

    /// <summary>
    /// Cleared and refilled on every Load.
    /// </summary>
    List<Experiment> _experiments = new List<Experiment>();


    
#endregion
}
