// Stand-in for S1API's Money: the player's cash, the same cash the game's shops take.
using Il2CppScheduleOne.Money;

namespace S1API.Money
{
	public static class Money
	{
		public static float GetCashBalance() => MoneyManager.Instance.cashBalance;
		public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) => MoneyManager.Instance.ChangeCashBalance(amount);
	}
}
