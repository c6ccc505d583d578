/*
 * Drives the menu screens through their click handlers, advancing frames between steps and finding
 * the screen each click opened. The tests cover saved options, the user ID, friends and fight
 * results, friend-count rewards, and the option pages' links. They also cover window close
 * callbacks and the single-play path from deck and COM selection into a fight. Several tests reset
 * the frame loop and start the game again, so their checks read only what survived in saved data.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class MenuTests : GameTest
	{
		/// <summary>
		/// Shared by several tests: clicks Option on the top menu, runs a frame, and returns the
		/// options screen that opened.
		/// </summary>
		static MenuOptionTop OpenOptions(MenuTop top)
		{
			top.OnClickOption();
			Run();
			return Find<MenuOptionTop>();
		}

		[Fact]
		public void OptionsAreSavedAndStillThereAfterARestart()
		{
			OpenOptions(StartGame()).OnClickGameSettings();
			Run();
			var option = Find<Option>();
			// Passing null as pointer data still triggers the button; the checks after the restart
			// expect this to have turned renderCardDraw off.
			option.button1.GetComponent<Button>().OnPointerClick(null);
			option.OnClickBGMMute();
			option.OnClickBack();
			Run();
			Assert.NotNull(Find<MenuOptionTop>());

			// Resetting and starting again acts as a restart, so the following values must come
			// from the saved options.
			FrameLoop.Reset();
			StartGame();
			var data = SaveManager.Instance.GetCurrentOptionData();
			Assert.False(data.renderCardDraw);
			Assert.True(data.BGMisMute);
			// With BGM muted its volume reads 0, while the sound effect volume stays at 1.
			Assert.Equal(0f, BGMManager.Instance.volume);
			Assert.Equal(1f, SEManager.Instance.volume);
		}

		[Fact]
		public void TheFirstRunsUserIsSavedAtOnce()
		{
			StartGame();
			string guid = SaveManager.Instance.userGuid;
			// No other step saves anything, so the same GUID after the restart shows the first run
			// wrote it at once.
			FrameLoop.Reset();
			StartGame();
			Assert.Equal(guid, SaveManager.Instance.userGuid);
		}

		[Fact]
		public void PlayerInfoLeadsToTheFriendsAndTheirResults()
		{
			var top = StartGame();
			Assert.Empty(SaveManager.Instance.GetFriendsInfo());
			SaveManager.Instance.AddFightResult("a", "Ann", "Ann", Fight.Result.Win);
			SaveManager.Instance.AddFightResult("b", "Bob", "Bob", Fight.Result.Lose);
			SaveManager.Instance.AddFightResult("a", "Ann", "Ann", Fight.Result.Lose);
			SaveManager.Instance.AddFightResult("a", "Ann", "Ann", Fight.Result.Draw);

			OpenOptions(top).OnClickPlayerInfo();
			Run();
			var info = Find<PlayerInfo>();
			// Four results from two user IDs give 2 friends, so repeated IDs count once.
			Assert.Equal("Friends: 2", info.friendNum.text);
			info.OnClickFriendList();
			Run();
			var items = Find<FriendList>().GetComponentsInChildren<FriendListItem>();
			Assert.Equal(new[] { "Ann", "Bob" }, items.Select(i => i.userName.text));
			items[0].OnClick();
			Run();
			var friend = Find<FriendUserInfo>();
			Assert.Equal("Ann", friend.playerName.text);
			// Ann has a win, a loss and a draw; the draw appears in neither count.
			Assert.Equal("Wins 1 / Losses 1", friend.fightResult.text);
			friend.OnClickBack();
			Run();
			Assert.NotNull(Find<FriendList>());
		}

		[Fact]
		public void ARewardIsReceivedOnceWhenItsFriendCountIsReached()
		{
			var top = StartGame();
			top.next = MenuTop.Menu.RewardCard;
			Run();
			var item = Find<RewardCardItem>();
			Assert.False(item.receiveOK.activeSelf);
			item.OnClick();
			Run();
			Assert.Equal("You need more friends for this reward.", Find<OKDialog>().messageText.text);
			Find<OKDialog>().OnClickOK();

			// One fight result adds the first friend, which is enough to unlock reward 1, as the
			// receiveOK check shows.
			SaveManager.Instance.AddFightResult("a", "Ann", "Ann", Fight.Result.Win);
			top.next = MenuTop.Menu.RewardCard;
			Run();
			item = Find<RewardCardItem>();
			Assert.True(item.receiveOK.activeSelf);
			item.OnClick();
			Run();
			Find<RewardWindow>().OnClick(true);
			// Each of the next three dialogs is confirmed one frame after the previous step.
			for (int i = 0; i < 3; i++)
			{
				Run();
				Find<RewardCardDialog>().OnClick(true);
			}
			Run(40);
			Assert.True(item.received.activeSelf);
			Assert.Equal(new[] { 1 }, SaveManager.Instance.GetSaveData().GetReceivedRewardIDs());
			// The reward ID must be written to save.json on disk as well as held in memory.
			Assert.Contains("\"receivedRewardIDs\":[1]", File.ReadAllText(Path.Combine(dataDir, "save.json")));

			item.OnClick();
			Run();
			Assert.Equal("You have received this reward.", Find<OKDialog>().messageText.text);
			// A second receipt of the same reward is refused.
			Assert.False(SaveManager.Instance.ReceiveReward(1));
		}

		[Fact]
		public void TheOptionPagesShowTheirTextAndOpenTheirAddresses()
		{
			var top = StartGame();
			// Opened links are captured from console output, each printed as an "OpenURL: " line.
			string log = ConsoleOutput(() =>
			{
				OpenOptions(top).OnClickCopyRight();
				Run();
				Assert.StartsWith("Copyright", Find<MenuCopyRight>().textUI.shownText);
				Find<MenuCopyRight>().OnClickClose();
				foreach (var open in new Action<MenuOptionTop>[] { m => m.OnClickTerms(), m => m.OnClickPrivacyPolicy(), m => m.OnClickLaw() })
				{
					Run();
					open(Find<MenuOptionTop>());
					Run();
					Find<MenuWebView>().OnClickClose();
				}
				Run();
				Find<MenuOptionTop>().OnClickCampaign();
				Run();
				Find<YesNoDialog>().OnClick(true);
				Run();
				Find<MenuOptionTop>().OnClickContact();
			});
			var data = BF.Data.Instance;
			// Substring(9) drops the nine-character "OpenURL: " prefix.
			var opened = log.Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).Trim()).ToArray();
			Assert.Equal(new[] { data.termsURL, data.privacyPolicyURL, data.lawURL, data.campainURL }, opened.Take(4));
			// The contact link is a mailto address whose body carries the escaped user ID.
			Assert.StartsWith("mailto:" + data.mailAddress + "?subject=", opened[4]);
			Assert.Contains(Uri.EscapeDataString("User ID: " + SaveManager.Instance.userGuid), opened[4]);
		}

		[Fact]
		public void AWindowKeptOnCloseCallsBackOnce()
		{
			StartGame();
			var window = new GameObject("Window").AddComponent<WindowAnimation>();
			Run();
			int closed = 0;
			// The callback must run exactly once after 30 frames; with false as the last argument
			// the window object is expected to survive.
			WindowAnimation.Close(window.gameObject, () => closed++, false);
			Run(30);
			Assert.Equal(1, closed);
			// Unity's overloaded != is used, so this is true only while the object is not
			// destroyed.
			Assert.True(window != null);
		}

		[Fact]
		public void SinglePlayWalksDeckAndComSelectToTheBattleAndBackOutOfEither()
		{
			StartGame();
			Open<MenuBattle>().OnClickSingle();
			Run();
			Find<DeckSelect>().OnBack();
			Run();
			Assert.NotNull(Open<MenuBattle>());

			Open<MenuBattle>().OnClickSingle();
			Run();
			var decks = Find<DeckSelect>().GetComponentsInChildren<DeckSelectItem>();
			// Only decks with playerUse above zero are listed.
			Assert.Equal(BF.Data.Instance.decks.Count(d => d.playerUse > 0), decks.Length);
			decks[1].OnClickDetail();
			Run();
			// Deck 1 must list 32 cards in its detail view.
			Assert.Equal(32, Find<ConfirmCardList>().GetCards.Count);
			Find<ConfirmCardList>().ForceClose();
			decks[1].OnClick();
			Run();
			Find<COMSelect>().OnBack();
			Run();
			Find<DeckSelect>().GetComponentsInChildren<DeckSelectItem>()[1].OnClick();
			Run();
			var coms = Find<COMSelect>().GetComponentsInChildren<COMSelectItem>();
			Assert.Equal(BF.Data.Instance.coms.Count, coms.Length);
			coms[0].OnClick();
			Run(2);

			var fight = StageRoot.Instance.GetComponentInChildren<Fight>();
			// initParam is non-public, so reflection is the only way to check what the COM choice
			// passed into the fight.
			var param = (Fight.SInitParam)typeof(Fight).GetField("initParam", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(fight);
			Assert.Equal(Fight.Mode.SINGLE, param.mode);
			Assert.Same(BF.Data.Instance.decks[1], param.deck1);
			Assert.Same(BF.Data.Instance.coms[0], param.com);
			Assert.Same(BF.Data.Instance.coms[0].deck, param.deck2);
			Assert.Equal(BF.Data.Instance.coms[0].displayName, param.enemyName);
		}
	}
}
