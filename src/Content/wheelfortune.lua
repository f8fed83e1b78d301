function render() drawtext("wheelfortune", 8, 8) end
function accept() exit() end
