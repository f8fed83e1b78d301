function loadresources() loadbuiltin("coin.ogg", "sound") end
function init() coin = sprite("Coin") end
function render() cls() drawsprite(coin, 8, 24) drawtext("memory", 8, 8) end
function accept() playsfx("coin.ogg") CoinsAwarded = 1 exit() end
