<?php
// Stand-in for the bundled WhoDASH web dashboard; the real dashboard is another program of the same maker.
echo "<h1>WhoDASH</h1>";
