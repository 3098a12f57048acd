/*
 * Tests the party page and the cue page against packets the fixture sends and reads. Incoming
 * partycreated, partyupdated, partyjoined and partyleft change PartyHandler's state and the page.
 * The buttons send joinparty, leaveparty, inviteFriendToParty and getpartycue. Some tests set
 * PartyHandler.partyID directly so that the packet they expect carries a known id.
 */
using System.Linq;
using System.Windows.Forms;
using Torrodex.UI;
using Torrodex.UI.Forms;
using Xunit;

namespace Torrodex.Tests
{
    [Collection("App")]
    public class PartyTests
    {
        private readonly App app;

        public PartyTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// Clicking btparty shows the page; its Party.instance is the UI form, not a server party.
        /// </summary>
        private static Party ShowPartyPage()
        {
            App.Find<Button>(Window.instance, "btparty").PerformClick();
            return Party.instance;
        }

        [Fact]
        public void PartyPackets_ReachPartyHandlerAndThePage()
        {
            Party page = ShowPartyPage();
            ListBox members = App.Find<ListBox>(page, "lbmembers");

            app.Send(ServerPackets.partycreated, p => { p.Write(true); p.Write(42); });
            // Two members follow the count, then the owner's id, 42, which marks alice as owner.
            app.Send(ServerPackets.partyupdated, p => { p.Write(2); App.WriteUser(p, 42, "alice", true); App.WriteUser(p, 43, "bob", true); p.Write(42); });
            App.Wait(() => PartyHandler.users.Count == 2);
            Assert.Equal(42, PartyHandler.partyID);
            Assert.Equal("Party 42", App.Find<Label>(page, "lbpartyid").Text);
            // The member whose id equals the owner id gets " (owner)" after the name.
            Assert.Equal(new[] { "alice (owner)", "bob" }, members.Items.Cast<string>());

            // A failed join for party 99 opens an Info form titled "Party join failed!" and keeps
            // party 42.
            app.Send(ServerPackets.partyjoined, p => { p.Write(false); p.Write(99); });
            App.Wait(() => Application.OpenForms.OfType<Info>().Any(f => f.Text == "Party join failed!"));
            Assert.Equal(42, PartyHandler.partyID);

            // A successful leave sets partyID to 0, shows "No party" and empties the member list.
            app.Send(ServerPackets.partyleft, p => { p.Write(true); p.Write(42); });
            App.Wait(() => PartyHandler.partyID == 0);
            Assert.Equal("No party", App.Find<Label>(page, "lbpartyid").Text);
            Assert.Empty(members.Items);
        }

        [Fact]
        public void JoinLeaveAndInvite_SendTheirPackets_AndAnIdThatIsNoNumberSendsNothing()
        {
            Party page = ShowPartyPage();
            TextBox tbpartyid = App.Find<TextBox>(page, "tbpartyid");

            // "abc" is no number, so this click sends nothing. The next Receive then gets the join
            // for 43 as the first packet.
            tbpartyid.Text = "abc";
            App.Find<Button>(page, "btjoin").PerformClick();
            tbpartyid.Text = "43";
            App.Find<Button>(page, "btjoin").PerformClick();
            Assert.Equal(43, app.Receive(ClientPackets.joinparty).ReadInt());

            // leaveparty carries PartyHandler.partyID, so it is set here to know what to expect.
            PartyHandler.partyID = 43;
            App.Find<Button>(page, "btleave").PerformClick();
            Assert.Equal(43, app.Receive(ClientPackets.leaveparty).ReadInt());

            App.Find<TextBox>(page, "tbinvite").Text = "bob";
            App.Find<Button>(page, "btinvite").PerformClick();
            Assert.Equal("bob", app.Receive(ClientPackets.inviteFriendToParty).ReadString());
        }

        [Fact]
        public void OpeningTheCue_AsksForIt_AndTheCueUpdateReachesThePage()
        {
            // The cue button asks for the cue of PartyHandler.partyID.
            PartyHandler.partyID = 42;
            App.Find<Button>(Window.instance, "btcue").PerformClick();
            Assert.Equal(42, app.Receive(ClientPackets.getpartycue).ReadInt());

            // Each song is id, title, author, duration and url; App.WriteSong always writes
            // "Tester" as author.
            app.Send(ServerPackets.partycueupdate, p => { p.Write(2); App.WriteSong(p, 1, "Sine Song", "file:///a.mp3", 30); App.WriteSong(p, 2, "Low Tremolo", "file:///b.mp3", 35); });

            ListBox cue = App.Find<ListBox>(Cue.instance, "lbcue");
            App.Wait(() => cue.Items.Count == 2);
            // A row reads "title - author (durations)": "Low Tremolo", "Tester" and 35 give "Low
            // Tremolo - Tester (35s)".
            Assert.Equal("Low Tremolo - Tester (35s)", cue.Items[1]);
        }
    }
}
