using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxnoTo.EltaNix.Common.Security
{
	/// <summary>
	/// Rates the strength of passwords.
	/// </summary>
	public class PasswordAdvisor
	{
		/// <summary>
		/// Checks the strength of the password.
		/// </summary>
		/// <returns>The strength.</returns>
		/// <param name="password">Password.</param>
		public static PasswordScore CheckStrength(string password)
		{
			// Scoring starts only after the early returns. At that point the length is between 8
			// and 20, so the score always ends up from 1 to 5.
			int score = 0;

			if (password == null)
				return PasswordScore.Blank;

			if (password.Length < 1)
				return PasswordScore.Blank;

			// if it's smaller than 8 characters, it's a weak ass password no matter what. 
			if (password.Length < 8)
				return PasswordScore.VeryWeak;

			// A password longer than 20 characters returns TooLong before any scoring. A
			// 21-character password therefore never counts as strong.
			if (password.Length > 20)
				return PasswordScore.TooLong;

			// pretty long password. Can't think of a reason for it to be longer than 20 chars.
			if (password.Length >= 8)
				score++;

			// extra, longer than 8 chars? 
			if (password.Length >= 12)
				score++;

			// has number(s)
			if (Regex.IsMatch(password, "[0-9]+"))
				score++;

			// has lowercase and uppercase letters
			if (Regex.IsMatch(password, "[a-z]") && Regex.IsMatch(password, "[A-Z]"))
				score++;

			// has special characters
			if (Regex.IsMatch(password, @"[!@#$%^&*()_+=\[{\]};:<>|./?,-]"))
				score++;

			// For example, "Abcdefgh1234!" scores 5: length ≥ 8, length ≥ 12, a digit, mixed case,
			// and '!'. "abcdefgh" scores 1. Characters outside the listed set, such as space or
			// '~', earn no special-character point.
			return (PasswordScore)score;
		}

		public static bool IsValidPassword(string password1, string password2)
		{
			// Leading and trailing spaces are trimmed before scoring. A null password becomes "".
			password1 = (password1 ?? "").Trim();
			var score = CheckStrength(password1);
			// The password is valid only when it scores Strong (4) or VeryStrong (5) and the
			// trimmed values match. The comparison is ordinal and case-sensitive.
			return new PasswordScore[] { PasswordScore.Strong, PasswordScore.VeryStrong }.Contains(score) && password1 == (password2 ?? "").Trim();
		}

		public static string StrengthText(string password)
		{
			string text = "";

			PasswordScore score = CheckStrength(password);

			switch (score)
			{
				case PasswordScore.TooLong:
					text = "Too Long";
					break;
				case PasswordScore.VeryStrong:
					text = "Very Strong";
					break;
				case PasswordScore.VeryWeak:
					text = "Very Weak";
					break;
				case PasswordScore.Medium:
					text = "Medium";
					break;
				case PasswordScore.Weak:
					text = "Weak";
					break;
				case PasswordScore.Strong:
					text = "Strong";
					break;
				case PasswordScore.Blank:
					text = "";
					break;
				default:
					text = score.ToString();
					break;
			}

			return text;
		}

		public static string PasswordStrengthColor(string password)
		{
			// Red is returned for TooLong, VeryWeak, Weak and Blank. Only Medium and above change
			// the color.
			string color = "Red";

			PasswordScore score = CheckStrength(password);

			switch (score)
			{
				case PasswordScore.TooLong:
					break;
				case PasswordScore.VeryStrong:
				case PasswordScore.Strong:
					color = "Green";
					break;
				case PasswordScore.VeryWeak:
					break;
				case PasswordScore.Medium:
					color = "Orange";
					break;
				case PasswordScore.Weak:
					break;
				case PasswordScore.Blank:
					break;
				default:
					break;
			}

			return color;
		}
	}
}
