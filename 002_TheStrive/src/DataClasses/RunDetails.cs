/*
 * An immutable record of one finished run that round-trips through a ';'-separated string and
 * sorts newest first.
 */
using System;

namespace TheStrive.DataClasses
{
	public readonly struct RunDetails : IComparable<RunDetails>
	{
		private const char STRING_SPLIT_CHARACTER = ';';
		
		public readonly string _playerName;
		public readonly float _runDuration;
		public readonly TraitSystem.Traits _characterTraits;
		public readonly DateTime _dateTime;

		public RunDetails(string playerName, float runDuration, TraitSystem.Traits characterTraits, DateTime dateTime)
		{
			_playerName = playerName;
			_runDuration = runDuration;
			_characterTraits = characterTraits;
			_dateTime = dateTime;
		}

		public static RunDetails FromString(string stringRepresentation)
		{
			// Fields are taken by position, so the player name must not contain ';'; parts after
			// the fourth are ignored and fewer than four throw.
			string[] splittedString = stringRepresentation.Split(STRING_SPLIT_CHARACTER);
			if (splittedString.Length < 4)
			{
				throw new ArgumentException("string representation (" + stringRepresentation + ") does not fit run details scheme");
			}
			return new RunDetails(splittedString[0], float.Parse(splittedString[1]), TraitSystem.Traits.FromString(splittedString[2]), DateTime.Parse(splittedString[3]));
		}
        
		public override string ToString()
		{
			// The :F format writes the duration with two decimals, e.g. 83.5 becomes 83.50, and :O
			// writes the date in round-trip ISO 8601 form that DateTime.Parse reads back.
			return $"{_playerName}{STRING_SPLIT_CHARACTER}{_runDuration:F}{STRING_SPLIT_CHARACTER}{_characterTraits.ToString()}{STRING_SPLIT_CHARACTER}{_dateTime:O}";
		}

		public int CompareTo(RunDetails other)
		{
			// Negated so later dates sort first; ties fall back to the shorter run, then to the
			// ordinal order of the names.
			int dateComparison = _dateTime.CompareTo(other._dateTime) * -1;
			if (dateComparison != 0)
			{
				return dateComparison;
			}
			
			int durationComparison = _runDuration.CompareTo(other._runDuration);
			if (durationComparison != 0)
			{
				return durationComparison;
			}
			
			return string.Compare(_playerName, other._playerName, StringComparison.Ordinal);
		}
	}
}
