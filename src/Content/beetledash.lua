function render() drawtext("beetledash", 8, 8) end
function accept() exit() end
