// The author's changes carry the anti-forgery token that the layout renders
function token(data) {
    return $.extend({ __RequestVerificationToken: $('input[name=__RequestVerificationToken]').val() }, data);
}

// Manage posts: update title and categories in place, unpublish, delete
function PostsAdminViewModel(posts) {
    var self = this;
    self.message = ko.observable('');
    self.categories = ko.observableArray([]);
    $.getJSON(root + 'Category/Get', self.categories);
    ko.utils.arrayForEach(posts, function (p) {
        p.selected = ko.observableArray(ko.utils.arrayMap(p.Categories || [], function (c) { return c.CatID; }));
    });
    self.posts = ko.observableArray(posts);

    function show(result) { self.message(result.Message); }
    self.update = function (p) {
        var categories = ko.utils.arrayFilter(self.categories(), function (c) { return p.selected.indexOf(c.CatID) >= 0; });
        $.post(root + 'Post/Update', { olid: p.FileID, FileID: p.FileID, Title: p.Title, Categories: JSON.stringify(categories) }, show);
    };
    self.unpublish = function (p) {
        $.post(root + 'Post/Unpublish/' + p.FileID, token({ title: p.Title }), function () { location.reload(); });
    };
    self.remove = function (p) {
        $.post(root + 'Post/Delete/' + p.FileID, token(), function (result) { show(result); self.posts.remove(p); });
    };
}

// Moderate comments: approve, reject or delete the checked ones, edit one
function CommentsAdminViewModel(comments) {
    var self = this;
    self.comments = comments;
    self.selected = ko.observableArray([]);
    self.message = ko.observable('');
    self.act = function (action) {
        $.post(root + 'Comment/' + action + '/' + self.selected().join(','), token(), function () { location.reload(); });
    };
    self.update = function (c) {
        $.post(root + 'Comment/Update', { olid: c.ID, ID: c.ID, Name: c.Name, Text: c.Text, FormattedTime: c.FormattedTime }, function (result) {
            self.message(result.Message);
        });
    };
}

// Manage categories: create, rename, delete, and move one up to reorder
function CategoriesAdminViewModel() {
    var self = this;
    self.categories = ko.observableArray([]);
    self.name = ko.observable('');
    self.message = ko.observable('');

    function load(result) {
        if (result) self.message(result.Message);
        $.getJSON(root + 'Category/Get', self.categories);
    }
    self.create = function () { $.post(root + 'Category/Create', { Name: self.name() }, load); };
    self.update = function (c) { $.post(root + 'Category/Update', { olid: c.CatID, CatID: c.CatID, Name: c.Name, Order: c.Order }, load); };
    self.remove = function (c) { $.post(root + 'Category/Delete/' + c.CatID, token(), load); };
    self.up = function (c) {
        var list = self.categories().slice(), i = list.indexOf(c);
        if (i > 0) list.splice(i - 1, 0, list.splice(i, 1)[0]);
        $.post(root + 'Category/Reorder', { order: ko.utils.arrayMap(list, function (x) { return x.CatID; }).join(',') }, load);
    };
    load();
}
