/*
 * Holds a read-only snapshot of one interstitial ad point: its name, incentivized flag, whether an
 * ad is ready, and the types of the shown and loading adapters. The two configuration sequences
 * are kept as given, then copied into lists on first property access and cached for later reads.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class InterstitialAdPointStatus {
	public readonly string AdPointName;
	public readonly bool Incentivized;
	public readonly string CurrentAdAdapter;
	public readonly string LoadingAdAdapter;
	public readonly bool HasAd;

    /// <summary>
    /// Each sequence is paired with a list that stays null until its property is first read.
    /// </summary>
    private IEnumerable<String> ConfigurationsEnum;
    private List<string> ConfigurationsList;
    private IEnumerable<string> ValidConfigurationsEnum;
    private List<string> ValidConfigurationsList;
	
	public InterstitialAdPointStatus(string adPointName, bool incentivized, bool hasAd, string currentAdAdapter, string loadingAdAdapter, IEnumerable<String> configurations, IEnumerable<string> validConfigurations) {
		AdPointName = adPointName;
		Incentivized = incentivized;
		HasAd = hasAd;
		CurrentAdAdapter = currentAdAdapter;
		LoadingAdAdapter = loadingAdAdapter;
		ConfigurationsEnum = configurations;
        ValidConfigurationsEnum = validConfigurations;
	}

    public List<String> Configurations {
        get {
            // A deferred sequence is read here, at first access, not when the constructor runs.
            // Later reads return this same cached list.
            if (ConfigurationsList == null) {
                ConfigurationsList = new List<string>(ConfigurationsEnum);
            }
            return ConfigurationsList;
        }
    }

    public List<string> ValidConfigurations {
        get {
            if (ValidConfigurationsList == null) {
                ValidConfigurationsList = new List<string>(ValidConfigurationsEnum);
            }
            return ValidConfigurationsList;
        }
    }
}
