using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuTopTests : GameTest
	{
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
