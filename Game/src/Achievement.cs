/// <summary>
/// The game-service achievements.
/// </summary>
public enum Achievement
{
	LocalGoatHero,
	YoureGoingToGoFarKid,
	WhateverFloatsYourGoat,
	MilkingYourself,
	Motorgoated,
	LosingYourWool,
	TheyAlmostGoatMe
}
