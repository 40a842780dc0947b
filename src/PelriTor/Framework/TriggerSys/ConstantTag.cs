using C5;

using UnityEngine;

namespace PelriTor.Framework.TriggerSys
{
	public enum Connector
	{
		AND,
		OR,
		XOR,
	}

	/// <summary>
	/// Bit flags: each base action owns one bit so a trigger can test several actions with a
	/// bitwise AND. Bits 16 to 19 and 27 to 29 are free for new actions.
	/// </summary>
	public enum TAction
	{
		none						= 0,
		scout						= 1 << 0,
		reach_level					= 1 << 1,
		steal_gold					= 1 << 2,
		steal_food					= 1 << 3,
		steal_stones				= 1 << 4,
		win_stars					= 1 << 5,
		win_battle					= 1 << 6,
		deploy_troop				= 1 << 7,
		reach_housing_deployed		= 1 << 8,
		reach_mana_deployed			= 1 << 9,
		deploy_spell				= 1 << 10,
		win_rank					= 1 << 11,
		destroy_building			= 1 << 12,
		kill_troop					= 1 << 13,
		/// <summary>
		/// Composite masks; a trigger on shared_unit_spawn (value 384) matches either deploy_troop
		/// or reach_housing_deployed.
		/// </summary>
		shared_unit_spawn       	= deploy_troop | reach_housing_deployed,
		shared_spell_spawn      	= deploy_spell | reach_mana_deployed,
		steal_gold_food_stones		= steal_gold | steal_food | steal_stones,
		ach_upgrade					= 1 << 20,
		ach_remove					= 1 << 21,
		ach_reach_crowns			= 1 << 22,
		ach_join_clan				= 1 << 23,
		ach_research				= 1 << 24,
		ach_finish_quest			= 1 << 25,
		ach_finish_daily_quest		= 1 << 26,
		teleport_next_area			= 1 << 30,
		/// <summary>
		/// Bit 31 is the int sign bit, so this value is negative; use bitwise tests, not
		/// comparisons, on TAction.
		/// </summary>
		unlock_daily_quest			= int.MinValue, // = 1 << 31
		powerup_0001				= 1 << 14,
		revive_0001					= 1 << 15,
		/// <summary>
		/// The events the game fires, by the base action (or mask) whose triggers they reach. A level
		/// reached counts for the level, the daily quest unlock and the sector teleport together.
		/// </summary>
		reach_level_0002			= reach_level | unlock_daily_quest | teleport_next_area,
		unit_produced				= deploy_troop,
		housing_space				= reach_housing_deployed,
		spell_casted				= deploy_spell,
		mana_spent					= reach_mana_deployed,
		building_destroyed			= destroy_building,
		unit_died					= kill_troop,
		destroy_3					= win_battle,
		destroy_1_2					= win_stars,
		attack_win					= win_rank,
		completed_quests_0003		= ach_finish_quest,
	}
}
