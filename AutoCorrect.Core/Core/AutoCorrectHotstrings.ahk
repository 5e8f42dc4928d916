; AutoCorrect hotstring library (AutoHotkey v2).
; ::typo::fix replaces a whole word; :?: also fixes the typo at the end of a longer word;
; :C: matches case exactly; an empty replacement marks a word that is never corrected.
#Requires AutoHotkey v2.0

::adn::and
::becuase::because
::wich::which
::untill::until
::recieve::f("receive")
:*:yuo::you
:C:THe::The
:C:Im::I'm
:?:ign::ing
::sign::
::design::
::align::
::foreign::
::campaign::
