function render() drawtext("wheelfortune", 8, 8) end
function accept() ItemsAwarded = {"CloudPowerUp"} exit() end
