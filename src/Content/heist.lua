function render() drawtext("heist", 8, 8) end
function accept() exit(3, 300) end
