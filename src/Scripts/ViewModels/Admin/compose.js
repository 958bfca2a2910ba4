// Compose screen: save, preview and publish a post, with its categories and attachments
function ComposeViewModel(data) {
    var self = this, post = data.Item1;
    self.categories = data.Item2;
    self.title = ko.observable(post.Title);
    self.contents = ko.observable(post.Contents);
    self.time = ko.observable(post.FormattedTime);
    self.selected = ko.observableArray(ko.utils.arrayMap(post.Categories || [], function (c) { return c.CatID; }));
    self.documents = ko.observableArray(post.Documents || []);
    self.message = ko.observable('');

    function form() {
        var categories = ko.utils.arrayFilter(self.categories, function (c) { return self.selected.indexOf(c.Item1) >= 0; });
        return {
            FileID: post.FileID || '', DraftID: post.DraftID || '', Type: post.Type,
            Title: self.title(), Contents: self.contents(),
            // an unchanged date keeps the post's whole time
            Time: self.time() === post.FormattedTime ? new Date(+post.Time.match(/\d+/)[0]).toISOString() : self.time(),
            Categories: JSON.stringify(ko.utils.arrayMap(categories, function (c) { return { CatID: c.Item1, Name: c.Item2 }; })),
            OldCategories: JSON.stringify(post.OldCategories || []),
            Documents: JSON.stringify(self.documents())
        };
    }

    self.save = function (done) {
        $.post(root + 'Post/Save', form(), function (result) {
            self.message(result.Message);
            if (result.Data) post.DraftID = result.Data;
            if (result.Result && typeof done === 'function') done();
        });
    };
    self.preview = function () {
        self.save(function () { window.open(root + 'Post/Preview/' + post.DraftID); });
    };
    self.publish = function () {
        $.post(root + 'Post/Publish', form(), function (result) { self.message(result.Message); });
    };
    self.upload = function (model, event) {
        var files = new FormData();
        $.each(event.target.files, function (i, file) { files.append('file' + i, file); });
        $.ajax({ url: root + 'Post/Upload', type: 'POST', data: files, processData: false, contentType: false, success: function (urls) {
            $.each(urls, function (i, url) { self.documents.push({ Id: url.split('/').pop() }); });
        } });
    };
    self.removeDocument = function (document) {
        $.post(root + 'Post/DeleteAttachment/' + document.Id, token({ fileId: post.DraftID || post.FileID }), function () {
            self.documents.remove(document);
        });
    };
}
