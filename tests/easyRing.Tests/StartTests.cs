/*
 * Checks the app's start state and the store choice: the app starts on MainPage with no saved
 * ringtones, amazon as the location and the ♦ mark on the amazon.com menu item, and tapping a
 * store item writes its key to the Location setting in isolated storage and moves the mark.
 */
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Xunit;
using static easyRing.Tests.Phone;

namespace easyRing.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsMainPageWithAmazonChosen()
        {
            Assert.NotNull(RunningApp);
            Assert.IsType<MainPage>(StartPage);
            Assert.Equal(0, StartSavedRingtones);
            Assert.Equal("amazon", StartLocation);
            Assert.Equal("♦ amazon.com", StartMenuAmazon);
            Assert.Equal("mobiles24.com", StartMenuMobiles24);
        }

        [Fact]
        public void ChoosingAStoreStoresItAndMovesTheMark()
        {
            MainPage page = ToMainPage();

            TapMenu(page, Mobiles24);
            Assert.Equal("mobiles24", Ui(() => IsolatedStorageSettings.ApplicationSettings["Location"]));
            Assert.Equal("amazon.com", Ui(() => ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[0]).Text));
            Assert.Equal("♦ mobiles24.com", Ui(() => ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[1]).Text));

            // Tapping back to amazon after mobiles24 shows that both the setting and the mark
            // follow each choice rather than keeping the start value.
            TapMenu(page, Amazon);
            Assert.Equal("amazon", Ui(() => IsolatedStorageSettings.ApplicationSettings["Location"]));
            Assert.Equal("♦ amazon.com", Ui(() => ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[0]).Text));
            Assert.Equal("mobiles24.com", Ui(() => ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[1]).Text));
        }
    }
}
