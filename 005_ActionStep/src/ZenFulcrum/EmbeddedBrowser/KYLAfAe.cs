namespace ZenFulcrum.EmbeddedBrowser {
}
