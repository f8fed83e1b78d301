function render() drawtext("tenguthump", 8, 8) end
function accept() exit() end
