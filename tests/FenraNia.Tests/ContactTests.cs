/*
 * Exercises the personal and public contact books through their page handlers. Each handler
 * answers JSON with a "status" field, which these tests expect to be 0 on success and 1 on
 * refusal; list handlers also give a "data" array and a "params1" total. The helpers post forms
 * with a page's antiforgery token, find newly made rows by name with MAX(id), and build list URLs
 * with Book. Tests check the JSON and also the DOM_CONTACT, DOM_CONTACT_GROUP and
 * DOM_CONTACT_RELATION rows. Deletes set status to -1, delete handlers act only on a POST, and
 * relation rows with group_id -1 mark contacts that are in no group.
 */
using System.Text.Json;
using FenraNia.Code;
using Xunit;

namespace FenraNia.Tests
{
    [Collection("web")]
    public class ContactTests(WebFactory web)
    {
        /// <summary>Calls a handler of the page and gives its JSON.</summary>
        static async Task<JsonElement> Get(HttpClient client, string url) => JsonDocument.Parse(await client.GetStringAsync(url)).RootElement;

        /// <summary>Posts a handler of the page with the page's antiforgery token and gives its JSON.</summary>
        static async Task<JsonElement> Post(HttpClient client, string page, string handler, Dictionary<string, string> fields) =>
            JsonDocument.Parse(await (await WebFactory.PostForm(client, page + "?handler=" + handler, fields, page)).Content.ReadAsStringAsync()).RootElement;

        /// <summary>Posts a delete handler as the page's Delete forms do (its keys in the query, the page's token) and gives its JSON.</summary>
        static async Task<JsonElement> Delete(HttpClient client, string url) =>
            JsonDocument.Parse(await (await WebFactory.PostForm(client, url, new(), url[..url.IndexOf('?')])).Content.ReadAsStringAsync()).RootElement;

        /// <summary>
        /// Reads each row's "name" from "data" in the order the handler listed them, which lets
        /// callers assert the list order.
        /// </summary>
        static string[] Names(JsonElement json) => json.GetProperty("data").EnumerateArray().Select(row => row.GetProperty("name").GetString()).ToArray();

        /// <summary>
        /// The table name is spliced into the SQL and the name is a parameter; when the name
        /// repeats, MAX gives the newest row.
        /// </summary>
        static long Id(string table, string name) => Convert.ToInt64(SqlDb.Scalar("SELECT MAX(id) FROM " + table + " WHERE name = @0", name));

        /// <summary>Adds a group and a contact in it to a book through the page's handlers; gives the group's id.</summary>
        static async Task<long> AddGroupAndContact(HttpClient client, string page, string isPublic, string group, string contact, string birthday = "")
        {
            // AddGroup must answer status 0 before the new group's id is looked up by its name.
            Assert.Equal(0, (await Post(client, page, "AddGroup", new() { ["is_public"] = isPublic, ["strGroupName"] = group })).GetProperty("status").GetInt32());
            long groupId = Id("DOM_CONTACT_GROUP", group);
            // AddContact's answer is not checked here; the tests that follow judge it by listing
            // the group.
            await Post(client, page, "AddContact", new() { ["is_public"] = isPublic, ["intContactGroupId"] = groupId.ToString(), ["strContactName"] = contact, ["strBirthday"] = birthday, ["strDepartment"] = "Sales" });
            return groupId;
        }

        /// <summary>
        /// Book("/office/contact", "SelectContact", "false", 7) gives
        /// "/office/contact?handler=SelectContact&amp;is_public=false&amp;group_id=7&amp;page_num=1&amp;page_size=10".
        /// Passing "" leaves group_id empty, as the group tag lists use, and search is appended as
        /// is, so it must start with '&amp;'.
        /// </summary>
        static string Book(string page, string handler, string isPublic, object groupId, string search = "") =>
            page + "?handler=" + handler + "&is_public=" + isPublic + "&group_id=" + groupId + "&page_num=1&page_size=10" + search;

        [Fact]
        public async Task ContactIndexListsGroupsAndContactsOfTheOwnBook()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "false", "Listed group", "Listed contact");
            // key_id narrows the group tags to names containing the given text.
            Assert.Contains("Listed group", Names(await Get(user, Book("/office/contact", "SelectGroupTag", "false", "", "&key_id=Listed"))));
            Assert.Contains("Listed group", Names(await Get(user, "/office/contact?handler=SelectContactGroup&is_public=false")));
            JsonElement contacts = await Get(user, Book("/office/contact", "SelectContact", "false", groupId));
            Assert.Equal(["Listed contact"], Names(contacts));
            // params1 is the total number of matching contacts, here the single one just added.
            Assert.Equal(1, contacts.GetProperty("params1").GetInt32());
            // A contact added with strDepartment "Sales" is expected to store department_id 2.
            Assert.Equal(2, contacts.GetProperty("data")[0].GetProperty("department_id").GetInt64());
            // The list pages carry the handler URLs their scripts call, which is all these two
            // assertions check.
            Assert.Contains("handler=SelectContact", await user.GetStringAsync("/office/contact/contact_list?group_id=" + groupId + "&is_public=false"));
            Assert.Contains("handler=SelectGroupTag", await user.GetStringAsync("/office/contact/group_list?is_public=false"));
        }

        [Fact]
        public async Task UpdateContactChangesItAndMovesItToTheNewGroup()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long oldGroup = await AddGroupAndContact(user, "/office/contact", "false", "Old group", "Moved contact");
            long newGroup = await AddGroupAndContact(user, "/office/contact", "false", "New group", "Staying contact");
            // intGroupId names the group the contact leaves and intContactGroupId the group it
            // joins; the test also changes the name and email.
            await Post(user, "/office/contact", "UpdateContact", new() { ["is_public"] = "false", ["intContactId"] = Id("DOM_CONTACT", "Moved contact").ToString(), ["intGroupId"] = oldGroup.ToString(), ["intContactGroupId"] = newGroup.ToString(), ["strContactName"] = "Moved contact, renamed", ["strEmail"] = "moved@example.org" });
            Assert.Empty(Names(await Get(user, Book("/office/contact", "SelectContact", "false", oldGroup))));
            // The moved contact must now be listed in the new group, ahead of the contact already
            // there.
            Assert.Equal(["Moved contact, renamed", "Staying contact"], Names(await Get(user, Book("/office/contact", "SelectContact", "false", newGroup))));
            Assert.Equal("moved@example.org", SqlDb.Scalar("SELECT email FROM DOM_CONTACT WHERE name = 'Moved contact, renamed'"));
        }

        [Fact]
        public async Task DeleteContactFromAllGroupsEndsIt()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "false", "Deleting group", "Deleted contact");
            long contactId = Id("DOM_CONTACT", "Deleted contact");
            // group_id -1 asks DeleteContact to end the contact in every group at once.
            string url = "/office/contact?handler=DeleteContact&group_id=-1&contact_id=" + contactId;
            // A GET does not delete: the contact's status stays 0.
            await user.GetAsync(url);
            Assert.Equal(0, SqlDb.Scalar("SELECT status FROM DOM_CONTACT WHERE id = @0", contactId));
            // The page's delete form builds its action from its own fields only when submitted, so
            // the delete arrives as a POST with its keys in the query; the Delete helper copies
            // this.
            Assert.Contains("<form method=\"post\" onsubmit=\"this.action = '?' + new URLSearchParams({ handler: 'DeleteContact', contact_id: this.contact_id.value, group_id: this.group_id.value })\">", await user.GetStringAsync("/office/contact"));
            Assert.Equal(0, (await Delete(user, url)).GetProperty("status").GetInt32());
            Assert.Empty(Names(await Get(user, Book("/office/contact", "SelectContact", "false", groupId))));
            // After the POST, the contact is soft-deleted with status -1 and leaves the group's
            // list.
            Assert.Equal(-1, SqlDb.Scalar("SELECT status FROM DOM_CONTACT WHERE id = @0", contactId));
        }

        [Fact]
        public async Task GroupsAreAddedRenamedAndDeleted()
        {
            HttpClient user = await web.SignIn("user", "user123");
            await Post(user, "/office/contact", "AddGroup", new() { ["is_public"] = "false", ["strGroupName"] = "Added group", ["strNotes"] = "first notes" });
            long groupId = Id("DOM_CONTACT_GROUP", "Added group");
            await Post(user, "/office/contact", "UpdateGroup", new() { ["intGroupId"] = groupId.ToString(), ["strGroupName"] = "Renamed group", ["strNotes"] = "new notes" });
            // A personal group made by this user must store person_id 2 and public 0 along with
            // the new name and notes.
            Assert.Equal("new notes", SqlDb.Scalar("SELECT notes FROM DOM_CONTACT_GROUP WHERE id = @0 AND name = 'Renamed group' AND person_id = 2 AND public = 0", groupId));
            string url = "/office/contact?handler=DeleteGroup&group_id=" + groupId;
            await user.GetAsync(url);
            // As with contacts, a GET of DeleteGroup leaves the group at status 0.
            Assert.Equal(0, SqlDb.Scalar("SELECT status FROM DOM_CONTACT_GROUP WHERE id = @0", groupId));
            Assert.Contains("<form method=\"post\" onsubmit=\"this.action = '?' + new URLSearchParams({ handler: 'DeleteGroup', group_id: this.group_id.value })\">", await user.GetStringAsync("/office/contact"));
            await Delete(user, url);
            Assert.DoesNotContain("Renamed group", Names(await Get(user, "/office/contact?handler=SelectContactGroup&is_public=false")));
        }

        [Fact]
        public async Task PublicPageListsThePublicBook()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "true", "Public group", "Public contact");
            // The public page shows birthdays in MM/DD/YYYY form, the same form that AddContact
            // takes.
            Assert.Contains("MM/DD/YYYY", await user.GetStringAsync("/office/contact/public"));
            Assert.Contains("Public group", Names(await Get(user, "/office/contact/public?handler=SelectGroupTag&page_num=1&page_size=50")));
            Assert.Equal(["Public contact"], Names(await Get(user, "/office/contact/public?handler=SelectContact&page_num=1&page_size=10&group_id=" + groupId)));
        }

        [Fact]
        public async Task ManageContactListsAndSearchesThePublicBook()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long groupId = await AddGroupAndContact(admin, "/office/mgmt/contact", "true", "Managed group", "Managed contact");
            // A public contact added through the manage page is expected to store person_id
            // 1000000000.
            Assert.Equal(1000000000L, SqlDb.Scalar("SELECT person_id FROM DOM_CONTACT WHERE name = 'Managed contact' AND public = 1"));
            Assert.Equal(["Managed contact"], Names(await Get(admin, Book("/office/mgmt/contact", "SelectContact", "true", groupId, "&key_id=Managed"))));
            Assert.Contains("Managed group", Names(await Get(admin, "/office/mgmt/contact?handler=SelectContactGroup&is_public=true")));
            Assert.Contains("MM/DD/YYYY", await admin.GetStringAsync("/office/mgmt/contact"));
            Assert.Contains("/office/mgmt/contact?handler=SelectContact", await admin.GetStringAsync("/office/mgmt/contact/contact_list?group_id=" + groupId));
            Assert.Contains("/office/mgmt/contact?handler=SelectGroupTag", await admin.GetStringAsync("/office/mgmt/contact/group_list"));
        }

        [Fact]
        public async Task ManageContactEditsAndDeletesPublicContacts()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            long groupId = await AddGroupAndContact(admin, "/office/mgmt/contact", "true", "Managed edit group", "Managed edited contact");
            long contactId = Id("DOM_CONTACT", "Managed edited contact");
            // Both group fields name the same group, so the contact is renamed without moving.
            await Post(admin, "/office/mgmt/contact", "UpdateContact", new() { ["is_public"] = "true", ["intContactId"] = contactId.ToString(), ["intGroupId"] = groupId.ToString(), ["intContactGroupId"] = groupId.ToString(), ["strContactName"] = "Managed contact, edited" });
            Assert.Equal(["Managed contact, edited"], Names(await Get(admin, Book("/office/mgmt/contact", "SelectContact", "true", groupId))));
            await Delete(admin, "/office/mgmt/contact?handler=DeleteContact&group_id=" + groupId + "&contact_id=" + contactId);
            Assert.Equal(-1, SqlDb.Scalar("SELECT status FROM DOM_CONTACT WHERE id = @0", contactId));
        }

        [Fact]
        public async Task ManageContactAddsRenamesAndDeletesPublicGroups()
        {
            HttpClient admin = await web.SignIn("admin", "admin123");
            await Post(admin, "/office/mgmt/contact", "AddGroup", new() { ["is_public"] = "true", ["strGroupName"] = "Managed added group" });
            long groupId = Id("DOM_CONTACT_GROUP", "Managed added group");
            await Post(admin, "/office/mgmt/contact", "UpdateGroup", new() { ["intGroupId"] = groupId.ToString(), ["strGroupName"] = "Managed renamed group" });
            Assert.Contains("Managed renamed group", Names(await Get(admin, Book("/office/mgmt/contact", "SelectGroupTag", "true", "", "&key_id=renamed"))));
            await Delete(admin, "/office/mgmt/contact?handler=DeleteGroup&group_id=" + groupId);
            Assert.Equal(-1, SqlDb.Scalar("SELECT status FROM DOM_CONTACT_GROUP WHERE id = @0 AND public = 1", groupId));
        }

        [Fact]
        public async Task APersonalContactIsInNoOtherBook()
        {
            HttpClient user = await web.SignIn("user", "user123");
            HttpClient admin = await web.SignIn("admin", "admin123");
            await AddGroupAndContact(user, "/office/contact", "false", "Private group", "Private contact");
            // Another account's personal book, the user's own public book and the public page must
            // all leave out this personal group.
            Assert.DoesNotContain("Private group", Names(await Get(admin, Book("/office/contact", "SelectGroupTag", "false", ""))));
            Assert.DoesNotContain("Private group", Names(await Get(user, Book("/office/contact", "SelectGroupTag", "true", ""))));
            Assert.DoesNotContain("Private group", Names(await Get(user, "/office/contact/public?handler=SelectGroupTag&page_num=1&page_size=100")));
            long groupId = Id("DOM_CONTACT_GROUP", "Private group");
            // Even with the group's id in hand, another account and the public page list none of
            // its contacts.
            Assert.Empty(Names(await Get(admin, Book("/office/contact", "SelectContact", "false", groupId))));
            Assert.Empty(Names(await Get(user, "/office/contact/public?handler=SelectContact&page_num=1&page_size=10&group_id=" + groupId)));
        }

        [Fact]
        public async Task DeletingAGroupUngroupsContactsInNoOtherGroupAndKeepsTheRest()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long deleted = await AddGroupAndContact(user, "/office/contact", "false", "Group to delete", "Only there");
            long kept = await AddGroupAndContact(user, "/office/contact", "false", "Group kept", "Also elsewhere");
            // A raw relation row for person 2 also puts "Also elsewhere" in the group about to be
            // deleted.
            SqlDb.Execute("INSERT INTO DOM_CONTACT_RELATION (person_id, contact_id, group_id, status) VALUES (2, @0, @1, 0)", Id("DOM_CONTACT", "Also elsewhere"), deleted);
            await Delete(user, "/office/contact?handler=DeleteGroup&group_id=" + deleted);
            // group_id -1 lists the ungrouped contacts. Only the contact that had no other group
            // should land there.
            string[] ungrouped = Names(await Get(user, Book("/office/contact", "SelectContact", "false", -1)));
            Assert.Contains("Only there", ungrouped);
            Assert.DoesNotContain("Also elsewhere", ungrouped);
            Assert.Equal(["Also elsewhere"], Names(await Get(user, Book("/office/contact", "SelectContact", "false", kept))));
        }

        [Fact]
        public async Task ABirthdayRangeBoundsTheList()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "false", "Birthday group", "Born in March", "03/15/1990");
            await Post(user, "/office/contact", "AddContact", new() { ["is_public"] = "false", ["intContactGroupId"] = groupId.ToString(), ["strContactName"] = "Born in June", ["strBirthday"] = "06/15/1990" });
            // Dates are in MM/DD/YYYY form, and both bounds are inclusive of the March birthday.
            Assert.Equal(["Born in March"], Names(await Get(user, Book("/office/contact", "SelectContact", "false", groupId, "&start_date=03/01/1990&end_date=03/31/1990"))));
            // A start date alone leaves the end open, so only the June birthday is listed.
            Assert.Equal(["Born in June"], Names(await Get(user, Book("/office/contact", "SelectContact", "false", groupId, "&start_date=04/01/1990"))));
            Assert.Equal(2, (await Get(user, Book("/office/contact", "SelectContact", "false", groupId))).GetProperty("params1").GetInt32());
        }

        [Fact]
        public async Task ALaterPageHoldsTheRowsAfterTheFirst()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "false", "Paged group", "First paged");
            await Post(user, "/office/contact", "AddContact", new() { ["is_public"] = "false", ["intContactGroupId"] = groupId.ToString(), ["strContactName"] = "Second paged" });
            // With a page size of 1, page 2 holds the second contact, while params1 still counts
            // both.
            JsonElement page = await Get(user, "/office/contact?handler=SelectContact&is_public=false&page_num=2&page_size=1&group_id=" + groupId);
            Assert.Equal(["Second paged"], Names(page));
            Assert.Equal(2, page.GetProperty("params1").GetInt32());
        }

        [Fact]
        public async Task AHandlerWithoutItsBookOrGroupFails()
        {
            HttpClient user = await web.SignIn("user", "user123");
            // Each call lacks something the handler needs: the book, a real group, or a book and
            // group for the new contact. Each must answer status 1.
            Assert.Equal(1, (await Get(user, "/office/contact?handler=SelectContactGroup")).GetProperty("status").GetInt32());
            Assert.Equal(1, (await Get(user, "/office/contact?handler=SelectContact&is_public=false&group_id=0")).GetProperty("status").GetInt32());
            Assert.Equal(1, (await Post(user, "/office/contact", "AddContact", new() { ["strContactName"] = "No book" })).GetProperty("status").GetInt32());
        }

        /// <summary>Adds a contact to a book in two new groups; gives the two groups' ids and the contact's.</summary>
        async Task<(long, long, long)> AddInTwoGroups(HttpClient client, string isPublic, string contact)
        {
            long first = await AddGroupAndContact(client, "/office/contact", isPublic, contact + ", first group", contact);
            await Post(client, "/office/contact", "AddGroup", new() { ["is_public"] = isPublic, ["strGroupName"] = contact + ", second group" });
            long second = Id("DOM_CONTACT_GROUP", contact + ", second group"), contactId = Id("DOM_CONTACT", contact);
            // The raw relation row adds the contact to the second group as well.
            SqlDb.Execute("INSERT INTO DOM_CONTACT_RELATION (person_id, contact_id, group_id, status) VALUES (2, @0, @1, 0)", contactId, second);
            return (first, second, contactId);
        }

        [Fact]
        public async Task RemovingAContactFromOneGroupKeepsItInTheOtherAndFromItsLastDeletesIt()
        {
            HttpClient user = await web.SignIn("user", "user123");
            (long first, long second, long contactId) = await AddInTwoGroups(user, "false", "In two groups");
            await Delete(user, "/office/contact?handler=DeleteContact&contact_id=" + contactId + "&group_id=" + first);
            Assert.Equal(["In two groups"], Names(await Get(user, Book("/office/contact", "SelectContact", "false", second))));
            // Leaving one group while still in another is expected to leave exactly one relation
            // row with group_id -1 for the contact.
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM DOM_CONTACT_RELATION WHERE contact_id = @0 AND group_id = -1 AND status = 0", contactId));
            // Removing the contact from its last group deletes the contact itself, setting status
            // -1.
            await Delete(user, "/office/contact?handler=DeleteContact&contact_id=" + contactId + "&group_id=" + second);
            Assert.Equal(-1, SqlDb.Scalar("SELECT status FROM DOM_CONTACT WHERE id = @0", contactId));
        }

        [Fact]
        public async Task AContactTakenFromOneGroupIsUngroupedWhenItsOtherGroupGoes()
        {
            HttpClient user = await web.SignIn("user", "user123");
            (long first, long second, long contactId) = await AddInTwoGroups(user, "true", "Public in two groups");
            await Delete(user, "/office/contact?handler=DeleteContact&contact_id=" + contactId + "&group_id=" + first);
            // Deleting the other group leaves the contact in no group, so it must appear under -1
            // in both the personal handler and the public page.
            await Delete(user, "/office/contact?handler=DeleteGroup&group_id=" + second);
            Assert.Contains("Public in two groups", Names(await Get(user, Book("/office/contact", "SelectContact", "true", -1))));
            Assert.Contains("Public in two groups", Names(await Get(user, "/office/contact/public?handler=SelectContact&page_num=1&page_size=100&group_id=-1")));
        }

        [Fact]
        public async Task DeletingTheGroupOfADeletedContactGivesItsOwnUngroupedRow()
        {
            HttpClient user = await web.SignIn("user", "user123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "false", "Group of the deleted", "Deleted before its group");
            long contactId = Id("DOM_CONTACT", "Deleted before its group");
            // The contact is marked deleted directly, before its group goes.
            SqlDb.Execute("UPDATE DOM_CONTACT SET status = -1 WHERE id = @0", contactId);
            await Delete(user, "/office/contact?handler=DeleteGroup&group_id=" + groupId);
            // Deleting the group must still leave exactly one group -1 row for the deleted
            // contact.
            Assert.Equal(1L, SqlDb.Scalar("SELECT COUNT(*) FROM DOM_CONTACT_RELATION WHERE contact_id = @0 AND group_id = -1", contactId));
        }

        [Fact]
        public async Task AnotherUsersContactAndGroupAreNeitherChangedNorDeleted()
        {
            HttpClient user = await web.SignIn("user", "user123");
            HttpClient admin = await web.SignIn("admin", "admin123");
            long groupId = await AddGroupAndContact(user, "/office/contact", "false", "Guarded group", "Guarded contact");
            long contactId = Id("DOM_CONTACT", "Guarded contact");
            // The administrator's account does not own these rows, so every change and delete is
            // refused with status 1.
            Assert.Equal(1, (await Post(admin, "/office/contact", "UpdateContact", new() { ["is_public"] = "false", ["intContactId"] = contactId.ToString(), ["intGroupId"] = groupId.ToString(), ["intContactGroupId"] = groupId.ToString(), ["strContactName"] = "Changed" })).GetProperty("status").GetInt32());
            Assert.Equal(1, (await Delete(admin, "/office/contact?handler=DeleteContact&group_id=-1&contact_id=" + contactId)).GetProperty("status").GetInt32());
            Assert.Equal(1, (await Post(admin, "/office/contact", "UpdateGroup", new() { ["intGroupId"] = groupId.ToString(), ["strGroupName"] = "Changed" })).GetProperty("status").GetInt32());
            Assert.Equal(1, (await Delete(admin, "/office/contact?handler=DeleteGroup&group_id=" + groupId)).GetProperty("status").GetInt32());
            // After the refusals, the user's contact and group are listed unchanged.
            Assert.Equal(["Guarded contact"], Names(await Get(user, Book("/office/contact", "SelectContact", "false", groupId))));
            Assert.Contains("Guarded group", Names(await Get(user, "/office/contact?handler=SelectContactGroup&is_public=false")));
        }
    }
}
