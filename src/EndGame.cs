/*
 * Data for one storyline: a name, and a list of scores keyed by outcome id. EndGameController
 * matches scores by id and reports the winner by list position. The enum's numeric order matters,
 * because the cheat ranges cast ints to ids.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndGame
{
	/// <summary>
	/// The name doubles as the Animator integer parameter and the cheat UI switch key.
	/// </summary>
	public readonly string Name;

	public List<EndGameValue> Values;
	
	public enum EndGameIds
	{
		Government,
		Revolution,
		War,
		Peace,
		CivilWar,
		
		HomeAlone,
		HomeWifeAndDaughter,
		HomeWife,
		HomeDaughter,
		HomeWifeAndDaughterPatrick,
		HomeWifePatrick,
		HomeDaughterPatrick,
		HomeArrest,
		
		MigrationArrest,
		MigrationFullFamily,
		MigrationWifeAndDaughter,
		MigrationWifeAndSon,
		MigrationSonAndDaughter,
		MigrationSon,
		MigrationDaughter,
		
		CarlCloned,
		CarlNotCloned
	}

	public class EndGameValue
	{
		public EndGameIds Id;
		public int Value;
	}
}
