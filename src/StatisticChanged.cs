/// <summary>
/// Callback type that receives a PlayerStatistics entry and a float value.
/// </summary>
public delegate void StatisticChanged(PlayerStatistics.StatisticEntry stat, float val);
