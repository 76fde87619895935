/*
 * Backs a daily login bonus page with eight per-day prize totals and eight day labels, kept as
 * hidden public fields annotated with default values. SetAllDailyPrizeTotals rebuilds every label
 * from one localized format string and copies totals from the bonus manager's array into the
 * fields by position. ClaimBonuses forwards to that same manager singleton. The fields change only
 * when SetAllDailyPrizeTotals runs, so anything reading them earlier sees whatever values they
 * already hold.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Player;

public class DailyLoginBonusPage : MonoBehaviour {
	
	
	/// <summary>
	/// Day N's total corresponds to index N-1 of the array returned by the manager's
	/// GetDailyPrizeTotals.
	/// </summary>
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay1;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay2;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay3;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay4;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay5;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay6;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay7;
	
	[DefaultPropertyValue(10000), HideInInspector]
	public int m_prizeTotalDay8;
	
	[DefaultPropertyValue("Day 1"), HideInInspector]
	public string m_prizeLableDay1;
	
	[DefaultPropertyValue("Day 2"), HideInInspector]
	public string m_prizeLableDay2;
	
	[DefaultPropertyValue("Day 3"), HideInInspector]
	public string m_prizeLableDay3;
	
	[DefaultPropertyValue("Day 4"), HideInInspector]
	public string m_prizeLableDay4;
	
	[DefaultPropertyValue("Day 5"), HideInInspector]
	public string m_prizeLableDay5;
	
	[DefaultPropertyValue("Day 6"), HideInInspector]
	public string m_prizeLableDay6;
	
	[DefaultPropertyValue("Day 7"), HideInInspector]
	public string m_prizeLableDay7;
	
	[DefaultPropertyValue("Day 8"), HideInInspector]
	public string m_prizeLableDay8;
    
	
    /// <summary>
    /// The page records nothing about claims; all claim logic and state live in the manager.
    /// </summary>
    public void ClaimBonuses() {
		MonoSingleton<DailyLoginBonusManager>.Instance.ClaimBonuses();
		return;
    }

    public void SetAllDailyPrizeTotals() {
    	// Each label passes its day number as the format argument to the same localized string, so
    	// day 3 is formatted with 3.
    	m_prizeLableDay1 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 1);
		m_prizeLableDay2 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 2);
		m_prizeLableDay3 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 3);
		m_prizeLableDay4 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 4);
		m_prizeLableDay5 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 5);
		m_prizeLableDay6 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 6);
		m_prizeLableDay7 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 7);
		m_prizeLableDay8 = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAY_NUMBER), 8);
    	
    	// The array may hold fewer than eight entries; SetTotal handles the shortfall.
    	int[] dailyPrizeTotals = MonoSingleton<DailyLoginBonusManager>.Instance.GetDailyPrizeTotals();

    	// With a five-element array, days 1–5 are overwritten and days 6–8 keep their previous
    	// values.
    	SetTotal(ref this.m_prizeTotalDay1, dailyPrizeTotals, 0);
    	SetTotal(ref this.m_prizeTotalDay2, dailyPrizeTotals, 1);
    	SetTotal(ref this.m_prizeTotalDay3, dailyPrizeTotals, 2);
    	SetTotal(ref this.m_prizeTotalDay4, dailyPrizeTotals, 3);
    	SetTotal(ref this.m_prizeTotalDay5, dailyPrizeTotals, 4);
    	SetTotal(ref this.m_prizeTotalDay6, dailyPrizeTotals, 5);
    	SetTotal(ref this.m_prizeTotalDay7, dailyPrizeTotals, 6);
    	SetTotal(ref this.m_prizeTotalDay8, dailyPrizeTotals, 7);

    }

    /// <summary>
    /// Writes through ref only when the index is below the array length, otherwise leaving the
    /// field untouched. A null array throws when Length is read.
    /// </summary>
    private void SetTotal(ref int total, int[] dailyPrizeTotals, int index) {
    	if(index < dailyPrizeTotals.Length) {
    		total = dailyPrizeTotals[index];
    	}
    }
}
