function render() drawtext("memory", 8, 8) end
function accept() exit() end
