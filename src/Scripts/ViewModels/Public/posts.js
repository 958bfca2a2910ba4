// Posts of the home and category pages; a category page gets more posts a page at a time
function PostsViewModel(posts, categoryId) {
    var self = this, page = 1;
    self.posts = ko.observableArray(posts);
    self.more = ko.observable(!!categoryId);
    self.getMore = function () {
        $.getJSON(root + 'Category/GetMore', { id: categoryId, page: page++ }, function (result) {
            if (result.Result) ko.utils.arrayPushAll(self.posts, result.Data);
            else self.more(false);
        });
    };
}

// A post with its comments and the form for a new comment
function PostViewModel(post) {
    var self = this;
    self.posts = [post];
    self.comments = ko.observableArray(post.Comments);
    self.name = ko.observable('');
    self.text = ko.observable('');
    self.message = ko.observable('');
    self.addComment = function () {
        $.post(root + 'Comment/Create', { FileID: post.FileID, Name: self.name(), Text: self.text() }, function (result) {
            self.message(result.Message);
            if (result.Result && result.Data.IsApproved) self.comments.push(result.Data);
        });
    };
}
