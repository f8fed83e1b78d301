function render() drawtext("magmamarathon", 8, 8) end
function accept() exit() end
