/*
 * Provides one shared animated texture. It is decoded from a Base64 string built into the code the
 * first time Load is called, and every later call returns it from a static cache. All callers
 * receive the same TextureGif instance; none gets its own copy.
 */
using Franca;
using Franca.Gif;
using Franca.Text;
using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen
{
    public class LoadingGif
    {
        /// <summary>
        /// Base64 text of the image data; only Load reads it, through Base64.Decode.
        /// </summary>
        private const string base64 = "R0lGODdhQQArAKIAAAAAAEIhNq8Hz/+dgf/x6AAAAAAAAAAAACH/C05FVFNDQVBFMi4wAwEAAAAh+QQJCgAAACwAAAAAQQArAAAD/wi63P4wykkrDNhqgMO+WUCM3ieJpMmgBDa2asSWSpdxNt29ed37NspswSIVU8fWq5X0NCdDzpI3JVWVvCR2SrvwalnjzsoMG80oV+r0lZ7L3Dd8rk5HZe1ZWm430/dVHTiDYGJafWRcemhNZGmFS2p+kYBbiXU4M45rmYKdJTk3LoI9niGBIU5dMQ2PRDBekawfIgMDoJwPP7MWAQK/thjAq7zFHMDBHbfGzDXDvr8CN828HdLR2NLUs9DZ3rDbJr4E3r/j5uG00SPR3e7pG93tNtfT8BXu0ijSt77E9zLmBRjATkA/bQDxmYtmi5zBfgl7XWtnq+KyiCestTNn8XMiRgfCNprzZ/HfR3kLpZHoZ+8jkXL6RhAcJcAlIREwVWKxcxLGvnJFKgpo4fEeoqEOsbGwqK8oPC0Flb4oqc8kNahAlx5EmBBqUqUzFlrddkjjSLPQxl7lsiKHt7Qud4FM61atTSKShra8e6KjU76AGSQAACH5BAkKAAAALAAAAABBACsAAAP/CLrc/jDKSSsM2GqAw75ZQIzeJ4mkyaAENrZqxJZKl3E23b153fs2ymzBIhVTx9arlfQ0J0POkjclVZW8JHZKu/BqWePOygwbzShX6vSVnsvcN3yuTkdl7VlabjfT91UdOINgYlp9ZFx6aE1kaYVLan6RIkVHizBjWIA6P545JZWCPYKDTSFOXTEra0QwXpGrGyIDAzqtDz+yFQECvrVOv6q7xL0CtbY2tsTMRMLGvgI3zbsd0tHYvsPUH9DZ2a/cKr0E39oC5dviQtHl59HQ6usy2TnnpfMWxr1q0sD8+WZpwzBgxK9k0gJq2HfQ3T95CoFguKYNmUWICifC2+jPe+KyiLnM7ePnEWM+b9j2MUk2DSQrc9JQFCwD0OVLgympOGJi082LnASQufDVQqjNIvVGCE0ZwChISe7gKUUYMyawjFCX5NRoA57JalcMaWtRb+LXYoG6mP1GriXWNg40SkXnNiK+XN5ofezJi4maq3x5FaQbdG/gwxASAAAh+QQJCgAAACwAAAAAQQArAAAD/wi63P4wykkrDNhqgMO+WUCM3ieJpMmgBDa2asSWSpdxNt29ed37NspswSIVU8fWq5X0NCdDzpI3JVWVvCR2SrvwalnjzsoMG80oV+r0lZ7L3Dd8rk5HZe1ZWm430/dVHTiDYGJafWRFan9yVFhphUuLjVkiM1R6SIuAkECCOJ85N3ZOLqUlIYEhpTFeAwM6BAMwD0ddrVACuq9Ou7AyQbgWAb6wNrzCySu7GLrOn8rCHQLEztbU0cnV19y02THEBNy64djfKtvP19u35xXpOeTE0O7D1NQo1K/45vUa8xhmiROwr0U/f+/uEZzlSwAThBvgvZo4sR3EE+TIUax4EXhYEID6Nt7ouCKdPFMtjIkiWWgcC4GmQv7qmI+bIkciOF5MYs2WCF1KkNGc0pMiiZ53EB5ZZ9QgP3oQeRblBdAGPpI+m510Kc6bUkldqk2zKWtmVCO19JkkV9biOUsnAsxam9NsVCEMRdV1y7LBT6+g+g4bKbjwhwQAIfkECQoAAAAsAAAAAEEAKwAAA/8Iutz+MMpJKwzYaoDDvllAjN4niaTJoAQ2tmrElkqXcTbdvXnd+zbKbMEiFVPH1quV9DQnQ86SNyVVlbwkdkq78GpZ487KDBvNKFfq9JWey9w3fK5OR2XtWVpuN9P3VR04g2BiWn1kRWp/clRYaYVLi41ZIjNUekiLgJBAgjifOTd2Ti6lJSGBIaUxXgMDOgQDMA9HXa1QArqvTruwMkG4FgG+sDa8wskruxi6zp/Kwh0CxM7W1NHJ1dfctNkxxATcuuHY3yrbz9fbt+cV6TnkxNDuw9TUKNSv+Ob1GvMYZokTsK9FP3/vyBGc5UsAE4Qb5pF7RZFiO4gn1AWoaBF2Y0R5GzlexChKUDVLG4N5JHLE2hiBpg6SrMLtUqKHHrW4HGFRhK4WHSFqGfGMJy+XIX8JnTIOBa+TAJEtZVqTCUh2I7/pmbbOIFKZCDsRqTkO30opF9Pdq+qNJDB1XR1mPcuSa1GpdIUweak0LxSGZfD6HfwgAQAh+QQJCgAAACwAAAAAQQArAAAD/wi63P4wykkrDNhqgMO+WUCM3ieJpMmgBDa2asSWSpdxNt29ed37NspswSIVU8fWq5X0NCdDzpI3JVWVvCR2SrvwalnjzsoMG80oV+r0lZ7L3Dd8rk5HZe1ZWm430/dVHTiDYGJafWRcemhNZGmFS2p+kSJFR4swY1iAOj+eOSWVgj2Cg00hTl0xK2tEMF6RqxsiAwM6rQ8/shUBAr61Tr+qu8S9ArW2NrbEzETCxr4CN827HdLR2L7D1B/Q2dmv3CbGBN/aAuXS4t3Y6dfR0NvrMt8559PzvPDSKNLAvfLy5YKHYcCIX8nUCdR37phBhKUWCmnoDxmygBIbeDMWwHMisIwrQIUiWPEiSB9XFHJkkgyfRC3YUI0w6KLXSS0HY7rhhJEazpzwliBD17EnMzv9gGp7YZHfspfhvGVjYRGgy3yqpBJkmlDhSY3m+PG493VgPRv7vJZ1NlUrx7UOMMTkaM8oSJEsiNqFy8HjU76AGyQAACH5BAkKAAAALAAAAABBACsAAAP/CLrc/jDKSSsM2GqAw75ZQIzeJ4mkyaAENrZqxJZKl3E23b153fs2ymzBIhVTx9arlfQ0J0POkjclVZW8JHZKu/BqWePOygwbzShX6vSVnsvcN3yuTkdl7VlabjfT91UdOINgYlp9ZFx6aE1kaYVLan6RgFuJdTgzjmuZgp0lOTcugj2eIYEhTl0xDY9EMF6RrB8iAwOgnA8/sxYBAr+2GMCrvMUcwMEdt8bMNcO+vwI3zbwd0tHY0tSz0NnesNu0vwTev77kxOFQ2CPR3e/qGt3YOdee8UL00ijSt77p+HTRwzCgnQB/2gLmMxfNFrmD/hRWgDYvgK2LyyQudGcOcWNGjSeyCbN4ESC+UCvckfA3TaOkLERcFCzjC6SbK0wg1XJocpsWg+ZeYswp0cYVkUswEuwZLglSHsnugWRRTholeDYLVd038l9LmyKqzrMnAFxWHOXGWi3LVKGwgUiDndWVg8kYuXNPFGS7s21ekAkAACH5BAkKAAAALAAAAABBACsAAAP/CLrc/jDKSSsM2GqAw75ZQIzeJ4mkyaAENrZqxJZKl3E23b153fs2ymzBIhVTx9arlfQ0J0POkjclVZW8JHZKu/BqWePOygwbzShX6vSVnsvcN3yuTkdl7VlabjfT91UdOINgYlp9ZFtqf3JUWGmFS4uNYSKAgHBOi5drOEGeNzmhdjhMnj5ukiGaMXgDA06dD0ddrUICuK8BubUOP7YWuwKvsBiwwMizvMK4N8nJHQLMuNS9zybT1Nq4MNetuwTb1QLh1t4VzCPjzdXn2OI50tLO7sHjatLF0vUfzB0D6oZh2MdPg79cABHSK3hLXjNixMwxvKBNWACIxyaiklFxctfFiBqJdFPWzNDCiXaseZQEMmQkMSsmQZRYT8u8gdKWzHQp8oW4aiyL8XwZDl5OK594HjF6tAW7kwVR/JxXLZoIcjTdSYWHs9lKXUM5TL04zSIBsGG7VgN4MCfasKD+lRN1NiPcWeFGArl7Airfvw0SAAAh+QQJCgAAACwAAAAAQQArAAAD/wi63P4wykkrDNhqgMO+WUCM3ieJpMmgBDa2asSWSpdxNt29ed37NspswSIVU8fWq5X0NCdDzpI3JVWVvCR2SrvwalnjzsoMG80oV+r0lZ7L3Dd8rk5HZe1ZWm430/dVHTiDYGJafWRban9yVFhphUuLjWEigIBwTouXazhBnjc5oXY4TJ4+bpIhmjF4AwNOnQ9HXa1CArivAbm1Dj+2FrsCr7AYsMDIs7zCuDfJyR0CzLjUvc8m09TauDDXrbsE29UC4dbeFcwj483V59jiOdLSzu7B42rSxdL1H8wdA+qGYdjHT4O/XAAR0it4S14zYsTMMbygTVgAiMcmGqy263JiRI0rJHJoZmjhREuzchAAWGYXyEK1BlajQqwbSEg+4C2BaOpmFhHipO2MeFHktSRBhfLQNc/o0StBi0Qj6HNK0qYdLb6MFC5pNosmGdL6uq0jOafnfkzLJvTs1hPxKq7M+BYKkzG66gpJWCav3r8PEgAAOw==";
        /// <summary>
        /// Null until the first Load succeeds; after that, it holds the one instance that every
        /// caller receives.
        /// </summary>
        private static TextureGif gif;

        public static TextureGif Load()
        {
            // Cached path: after the first successful call, nothing is decoded and no texture is
            // created again.
            if (gif != null)
                return gif;

            // The decoded bytes go straight to TextureGif with fixed options: autoLoseContext on,
            // mipMaps off and premultiply on.
            gif = new TextureGif(
                Base64.Decode(base64),
                autoLoseContext: true,
                mipMaps: false,
                premultiply: true
            );
            // If the constructor throws, gif stays null, so the next call decodes and tries again.
            return gif;
        }
    }
}
