function render() drawtext("barkanoid", 8, 8) end
function accept() exit() end
