/*
 * Checks that requesting the already open menu replaces it with a new instance, and that message
 * lines lacking a tab are skipped.
 */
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
			// Unity's overloaded == makes this true once the first menu is destroyed.
			Assert.True(first == null);
			Assert.NotNull(second);
		}

		[Fact]
		public void AMessageLineWithoutATabIsSkipped()
		{
			StartGame();
			// The note line has no tab and is skipped; {0} in MSG2 is filled from the extra
			// argument.
			MessageManager.Instance.Load(new TextAsset("MSG1\tOne\n// a note\nMSG2\tTwo {0}\n"));
			Assert.Equal("One", MessageManager.Instance.GetMessage("MSG1"));
			Assert.Equal("Two 2", MessageManager.Instance.GetMessage("MSG2", "2"));
		}
	}
}
