/*
 * Drives the friends page and the invite panel over the fixture's socket. Each packet the page
 * sends is read back with Receive, which also checks its id, so a missing or extra packet fails
 * here or in the next read.
 */
using System.Linq;
using System.Windows.Forms;
using Torrodex.UI;
using Torrodex.UI.Forms;
using Xunit;

namespace Torrodex.Tests
{
    [Collection("App")]
    public class FriendsTests
    {
        private readonly App app;

        public FriendsTests(App app)
        {
            this.app = app;
        }

        [Fact]
        public void FriendList_ReachesThePageWithOnlineStates_AndThePageAddsAndInvites()
        {
            App.Find<Button>(Window.instance, "btfriends").PerformClick();
            // Opening the page asks the server for the list before anything is shown.
            app.Receive(ClientPackets.requestupdatefrienlist);

            // The list is a count, then id, name and online for each user; an offline friend has
            // id 0, as the server's FriendList writes it.
            app.Send(ServerPackets.updatefrienlist, p => { p.Write(2); App.WriteUser(p, 43, "bob", true); App.WriteUser(p, 0, "carol", false); });
            ListBox friends = App.Find<ListBox>(Friends.instance, "lbfriends");
            App.Wait(() => friends.Items.Count == 2);
            // Each row is the name plus its online state, in the order the packet gave.
            Assert.Equal(new[] { "bob (online)", "carol (offline)" }, friends.Items.Cast<string>());

            App.Find<TextBox>(Friends.instance, "tbusername").Text = "dave";
            App.Find<Button>(Friends.instance, "btaddfriend").PerformClick();
            Assert.Equal("dave", app.Receive(ClientPackets.addFriend).ReadString());

            // Index 1 is carol, who is offline; the invite is still sent by name.
            friends.SelectedIndex = 1;
            App.Find<Button>(Friends.instance, "btinvite").PerformClick();
            Assert.Equal("carol", app.Receive(ClientPackets.inviteFriendToParty).ReadString());
        }

        [Fact]
        public void Invite_ShowsThePanel_JoinSendsTheInvitersId_DeclineOnlyHidesIt()
        {
            Panel panel = App.Find<Panel>(Window.instance, "pninvite");

            // Fields are the inviter's id, then the inviter's name.
            app.Send(ServerPackets.invitetoparty, p => { p.Write(43); p.Write("bob"); });
            App.Wait(() => panel.Visible);
            Assert.StartsWith("bob", App.Find<Label>(panel, "lbinvite").Text);
            App.Find<Button>(panel, "btjoin").PerformClick();
            // Joining sends the inviter's id as the party id, and the panel hides.
            Assert.Equal(43, app.Receive(ClientPackets.joinparty).ReadInt());
            Assert.False(panel.Visible);

            app.Send(ServerPackets.invitetoparty, p => { p.Write(44); p.Write("carol"); });
            App.Wait(() => panel.Visible);
            App.Find<Button>(panel, "btdecline").PerformClick();
            Assert.False(panel.Visible);
            // Declining hides the panel and sends no packet at all.
            Assert.True(app.Quiet());
        }
    }
}
