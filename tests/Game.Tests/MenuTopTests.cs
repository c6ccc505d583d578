using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuTopTests : GameTest
	{
		[Fact]
		public void StartOpensTheBattleMenuWhoseSinglePlayReachesMenuTop()
		{
			var top = StartGame();
			var battle = Open<MenuBattle>();
			Assert.NotNull(battle);

			battle.OnClickSingle();
			Assert.Equal(MenuTop.Menu.SinglePlay, top.next);
			FrameLoop.RunFrames(3);
			Assert.True(battle == null, "the battle menu closes on the request");
		}

		[Fact]
		public void ARequestForTheOpenMenuReopensIt()
		{
			var top = StartGame();
			var first = Open<MenuBattle>();

			top.next = MenuTop.Menu.Battle;
			FrameLoop.RunFrames(3);

			var second = Open<MenuBattle>();
			Assert.True(first == null);
			Assert.NotNull(second);
		}
	}
}
