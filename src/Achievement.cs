	public delegate void AchievementCompleted(Achievement achievement);
