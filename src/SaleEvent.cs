/*
 * Defines a sale window from data-bundle date fields. SetDates builds the start and end DateTimes,
 * and the query methods compare them with local time. IsDynamicSalesEventGoingOn and
 * GetTimeLeftText call SetDates themselves. IsSaleEventPending, TimeToSaleStartEvent and
 * GetSalesTimeLeft use whatever dates were last built, so they see MinValue until SetDates has
 * run.
 */
using System;
using UnityEngine;

[DataBundleClass]
public class SaleEvent
{
	private DateTime    mStartDate = DateTime.MinValue;
	private DateTime    mEndDate = DateTime.MinValue;

	[DataBundleKey(Schema = typeof(DynamicEnums), ColumnWidth = 200, Table = "SaleEventKeys")]
	public DataBundleRecordKey	mKey;

    public int              mStartYear;
    public int              mStartMonth;
    public int              mStartDay;
           
    public int              mStartHour;
    public int              mStartMinute;

    public int              mEndYear;
    public int              mEndMonth;
    public int              mEndDay;
           
    public int              mEndHour;
    public int              mEndMinute;
	
	public void SetDates() {
        // If every start field is zero or below, both dates are left untouched, which means
        // MinValue if they were never built.
        if ((mStartYear <= 0) && (mStartMonth <= 0) && (mStartDay <= 0) && (mStartHour <= 0) && (mStartMinute <= 0)) {
            return;
        }
        
		try {
			mStartDate = new DateTime(mStartYear, mStartMonth, mStartDay, mStartHour, mStartMinute, 0);
			mEndDate = new DateTime(mEndYear, mEndMonth, mEndDay, mEndHour, mEndMinute, 0);
		}
		catch {				// incase they got a start date that does not exist
			mStartDate = DateTime.MinValue;
			mEndDate = DateTime.MinValue;
		}
	}
	
	public bool IsDynamicSalesEventGoingOn() {
		SetDates();

		// no times are set skip the rest
		if (mStartDate == mEndDate) {
			return false;
		}
		
		// Both bounds are exclusive, so the sale is off exactly at mStartDate and exactly at
		// mEndDate.
		if (DateTime.Now.CompareTo(mStartDate) > 0 &&
			DateTime.Now.CompareTo(mEndDate) < 0 ) {
			return true;
		}
		
		return false;
	}
	
	public TimeSpan GetSalesTimeLeft() {
		return mEndDate.Subtract(DateTime.Now);
	}

	public string GetTimeLeftText() {
		SetDates();
			
		TimeSpan salesTimeLeft = GetSalesTimeLeft();
		if (salesTimeLeft.CompareTo(TimeSpan.Zero) < 0)  {
			return string.Empty;
		}
		
		string saleTime = string.Empty;
		if (salesTimeLeft.Days > 0) {
			if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.English) {
				// Days and hours are rounded up by adding one, so 2 days 5 hours left shows as 3
				// days.
				saleTime = GameText.BuildString(GameText.ID.DaysLeft, salesTimeLeft.Days + 1);
			}
			else {
				saleTime = (salesTimeLeft.Days + 1) + " " + GameText.GetString(GameText.ID.DaysLeft);
			}
		}
		else if (salesTimeLeft.Hours > 0) {
			if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.English) {
				saleTime = GameText.BuildString(GameText.ID.HoursLeft, salesTimeLeft.Hours + 1);
			}
			else {
				saleTime = (salesTimeLeft.Hours + 1) + " " + GameText.GetString(GameText.ID.HoursLeft);
			}
		}
		else {
			// Under an hour, the text is zero-padded minutes and seconds, so 7 minutes 3 seconds
			// becomes 07:03.
			if (salesTimeLeft.Minutes < 10) {
				saleTime = "0";
			}
			saleTime += salesTimeLeft.Minutes + ":";
			if (salesTimeLeft.Seconds < 10) {
				saleTime += "0";
			}
			saleTime += salesTimeLeft.Seconds;
		}
		
		return saleTime;
	}
	
	public bool IsSaleEventPending() {
        if (mStartDate != DateTime.MinValue && mEndDate != DateTime.MinValue) {
            // Pending means both dates are set and the current time is at or before the start.
            if (DateTime.Now.CompareTo(mStartDate) <= 0) {
		        return true;
            }
		}
		
		return false;
	}
	
	public float TimeToSaleStartEvent() {
		if (mStartDate != DateTime.MinValue &&
			mEndDate != DateTime.MinValue) {
			return (float)(mStartDate.Subtract(DateTime.Now).TotalMinutes);
		}
		
		// float.MaxValue means no start date has been built.
		return float.MaxValue;
	}
}
