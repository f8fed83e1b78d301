function render() drawtext("kappaquest", 8, 8) end
function accept() exit() end
