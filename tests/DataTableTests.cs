// The remote values the game reads from the data tables.
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class DataTableTests
{
	private static string Tables()
	{
		return File.ReadAllText(Path.Combine(Engine.ResourcesFolder, "DataBundle", "DataTables.txt"));
	}

	// Job 25: coming back to the game checks for a forced update: only online, and only when the
	// tables' version is below the game's own, does it bring the update alert.
	[Fact]
	public void ComingBackOnlineWithOlderTablesAsksForTheUpdate()
	{
		GameRun game = GameRun.Playing();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.DoesNotContain("Alert: ", GameRun.Log(() => game.Do("key home")));

		Assert.True(DataBundleRuntime.Load(Tables().Replace("\"DataBundleVersion\": {\"mValue\": 91}", "\"DataBundleVersion\": {\"mValue\": 90}")));
		Assert.Contains("Alert: Force Update Title: Force Update Body [Force Update Accept -> http", GameRun.Log(() => game.Do("key home")));

		Application.internetReachability = NetworkReachability.NotReachable;
		Assert.DoesNotContain("Alert: ", GameRun.Log(() => game.Do("key home")));
	}

	// A sale is on between its start and its end, and not before or after.
	[Fact]
	public void SaleIsOnOnlyBetweenItsDates()
	{
		GameRun.Playing();
		Assert.False(DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn("GoldSale"));

		DateTime now = DateTime.Now;
		string gold = "\"GoldSale\": {\"mStartYear\": 2013, \"mStartMonth\": 11, \"mStartDay\": 29, \"mStartHour\": 0, \"mStartMinute\": 0, \"mEndYear\": 2013, \"mEndMonth\": 12, \"mEndDay\": 2,";
		Func<DateTime, DateTime, string> sale = (start, end) => string.Format(
			"\"GoldSale\": {{\"mStartYear\": {0}, \"mStartMonth\": {1}, \"mStartDay\": {2}, \"mStartHour\": {3}, \"mStartMinute\": 0, \"mEndYear\": {4}, \"mEndMonth\": {5}, \"mEndDay\": {6},",
			start.Year, start.Month, start.Day, start.Hour, end.Year, end.Month, end.Day);

		Assert.True(DataBundleRuntime.Load(Tables().Replace(gold, sale(now.AddDays(-1), now.AddDays(2)))));
		Assert.True(DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn("GoldSale"));
		Assert.Equal("Days Left 2", DynamicValueGrabber.instance.GetTimeLeftText("GoldSale"));

		Assert.True(DataBundleRuntime.Load(Tables().Replace(gold, sale(now.AddDays(2), now.AddDays(4)))));
		Assert.False(DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn("GoldSale"));
	}
}
